-- A small drug catalogue for the tests: two painkillers with ibuprofen, two with paracetamol, one
-- vital-list drug, one psychoactive sedative, their forms, makers, categories and symptoms.
INSERT INTO Forms VALUES (1, 'Таблетки', 'form_tablets'), (2, 'Сироп', 'form_syrup');
INSERT INTO Dosages VALUES (1, '200 мг'), (2, '500 мг'), (3, '100 мл');
INSERT INTO Packages VALUES (1, '10 шт.'), (2, '20 шт.'), (3, '1 фл.');
INSERT INTO Manufacturers VALUES (1, 'Рекитт'), (2, 'Фармстандарт'), (3, 'ГСК');
INSERT INTO Registrations VALUES (1, 'ЛС-000001');
INSERT INTO RegistrationLinks VALUES (1, 1, 1);
INSERT INTO Categories VALUES (1, 'Обезболивающие', 'обезболивающие,анальгетики', 'cat_pain', 2),
	(2, 'Жаропонижающие', 'жаропонижающие', 'cat_fever', 1), (3, 'Успокоительные', 'успокоительные', 'cat_calm', 0);
INSERT INTO CategoryClosureTable VALUES (1, 0, 1), (2, 0, 2), (3, 0, 3);
INSERT INTO Drugs VALUES
	(1, 'Нурофен', 'нурофен,nurofen', 'Нурофен снимает боль и жар.', 0, 120, 0, 0, 0, 0),
	(2, 'Ибупрофен', 'ибупрофен', 'Ибупрофен снимает боль.', 0, 40, 0, 0, 0, 0),
	(3, 'Парацетамол', 'парацетамол', 'Парацетамол снижает температуру.', 0, 30, 0, 0, 0, 0),
	(4, 'Панадол', 'панадол', '', 0, 90, 0, 0, 0, 0),
	(5, 'Феназепам', 'феназепам', 'Успокоительное средство для взрослых.', 0, 200, 0, 0, 0, 1);
INSERT INTO Substances VALUES (1, 'Ибупрофен', 'ибупрофен'), (2, 'Парацетамол', 'парацетамол'), (3, 'Бромдигидрохлорфенилбензодиазепин', 'феназепам');
INSERT INTO SubstanceLinks VALUES (1, 1, 1, 1), (2, 1, 2, 1), (3, 2, 3, 1), (4, 2, 4, 1), (5, 3, 5, 1);
INSERT INTO CategoryLinks VALUES (1, 1, 1), (2, 1, 2), (3, 2, 3), (4, 2, 4), (5, 2, 1), (6, 3, 5);
INSERT INTO Symptoms VALUES (1, 'Головная боль', 'головная боль', 1), (2, 'Температура', 'температура,жар', 1),
	(3, 'Тошнота', 'тошнота', 2), (4, 'Потеря сознания', 'потеря сознания,обморок', 3);
INSERT INTO SymptDrugLinks VALUES (1, 1, 1, 1), (2, 2, 1, 1), (3, 1, 2, 1), (4, 2, 3, 1), (5, 2, 4, 1), (6, 1, 4, 2);
INSERT INTO Symptomatics VALUES (1, 1, 0), (2, 2, 0);
INSERT INTO AddSymptomLinks VALUES (1, 1, 2), (2, 2, 1);
INSERT INTO StopSymptomLinks VALUES (1, 1, 3);
-- uid, DrugId, ManufacturerId, FormId, DosageId, PackageId, barcode, itsExactBarcode, ruNumber, MinCost, Sugar,
-- ImpactOnAttention, Alcohol, allowedWhisPregnancy, Age, AgeMonth, OnlyForRecipe, RemoveFromSell, linkToStore, ImportantDrug, ourMinCostUid
INSERT INTO ManufacturerLinks VALUES
	(1, 1, 1, 1, 1, 1, '4600000000011', 1, 'ЛС-1', 120, 0, 0, 0, 1, 12, 0, 0, 0, '', 0, 1),
	(2, 1, 1, 2, 3, 3, '4600000000028', 1, 'ЛС-2', 150, 1, 0, 0, 1, 0, 0, 0, 0, '', 0, 2),
	(3, 2, 2, 1, 1, 2, '4600000000035', 1, 'ЛС-3', 40, 0, 0, 0, 1, 0, 0, 0, 0, '', 1, 3),
	(4, 3, 2, 1, 2, 1, '4600000000042', 1, 'ЛС-4', 30, 0, 0, 0, 1, 0, 0, 0, 0, '', 1, 4),
	(5, 4, 3, 1, 2, 2, '4600000000059', 1, 'ЛС-5', 90, 0, 0, 0, 1, 0, 0, 0, 0, '', 0, 5),
	(6, 5, 2, 1, 1, 1, '4600000000066', 1, 'ЛС-6', 200, 0, 1, 0, 0, 18, 0, 1, 0, '', 0, 6);
-- A child category (tree browsing) and a vital drug over 500 with a photo and a store link.
INSERT INTO Categories VALUES (4, 'Снотворные', 'снотворные', '', 0);
INSERT INTO CategoryClosureTable VALUES (4, 3, 4);
INSERT INTO CategoryLinks VALUES (7, 4, 5);
INSERT INTO Drugs VALUES (6, 'Аспирин', 'аспирин,aspirin', 'Аспирин разжижает кровь.', 0, 600, 1, 0, 0, 0);
INSERT INTO ManufacturerLinks VALUES
	(7, 6, 3, 1, 2, 1, '4600000000073', 1, 'ЛС-7', 600, 0, 0, 0, 1, 0, 0, 0, 0, 'https://shop.example/aspirin', 1, 7);
