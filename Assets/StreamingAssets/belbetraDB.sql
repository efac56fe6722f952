-- Source of belbetraDB.db3, the read-only drug reference, shipped zipped as belbetraDB.zip.
-- Holds only the rows the code names: the regions Moscow (profile default) and Saint Petersburg; the drug catalogue tables are left empty.
CREATE TABLE Drugs (
  DrugId            INTEGER PRIMARY KEY,
  Name              TEXT,
  NamesForSearch    TEXT,
  Info              TEXT,
  Gender            INTEGER,
  MinCost           REAL,
  ImgData           INTEGER,
  DietarySupplement INTEGER,
  Homeopathy        INTEGER,
  Psychoactive      INTEGER
);
CREATE TABLE Forms        (FormId INTEGER PRIMARY KEY, FormName TEXT, FormImgName TEXT);
CREATE TABLE Dosages      (DosageId INTEGER PRIMARY KEY, DosageName TEXT);
CREATE TABLE Packages     (PackageId INTEGER PRIMARY KEY, PackageName TEXT);
CREATE TABLE Manufacturers(ManufacturerId INTEGER PRIMARY KEY, ManufacturerName TEXT);
CREATE TABLE Registrations(RegistrationId INTEGER PRIMARY KEY, RegistrationName TEXT);
CREATE TABLE RegistrationLinks(uid INTEGER PRIMARY KEY, RegistrationId INTEGER, DrugId INTEGER);
CREATE TABLE Categories (
  CategoryId             INTEGER PRIMARY KEY,
  CategoryName           TEXT,
  CategoryNamesForSearch TEXT,
  icon_name              TEXT,
  IsPopular              INTEGER
);
CREATE TABLE CategoryLinks        (uid INTEGER PRIMARY KEY, CategoryId INTEGER, DrugId INTEGER);
CREATE TABLE CategoryClosureTable (uid INTEGER PRIMARY KEY, CategoryAncestorId INTEGER, CategoryDescendantId INTEGER);
CREATE TABLE Substances     (SubstanceId INTEGER PRIMARY KEY, SubstanceName TEXT, SubstanceNamesForSearch TEXT);
CREATE TABLE SubstanceLinks (uid INTEGER PRIMARY KEY, SubstanceId INTEGER, DrugId INTEGER, Priority INTEGER);
CREATE TABLE Symptoms       (SymptomeId INTEGER PRIMARY KEY, SymptomName TEXT, SymptomNamesForSearch TEXT, SymptomeType INTEGER);
CREATE TABLE SymptDrugLinks (uid INTEGER PRIMARY KEY, SymptomeId INTEGER, DrugId INTEGER, SymptType INTEGER);
CREATE TABLE Symptomatics   (SymptomaticId INTEGER PRIMARY KEY, BaseSymptomeId INTEGER, byPrescriptionOnly INTEGER);
CREATE TABLE AddSymptomLinks  (uid INTEGER PRIMARY KEY, SymptomaticId INTEGER, SymptomeId INTEGER);
CREATE TABLE StopSymptomLinks (uid INTEGER PRIMARY KEY, SymptomaticId INTEGER, SymptomeId INTEGER);
CREATE TABLE RegionCostCoefs (
  RegionCostCoefId INTEGER PRIMARY KEY,
  RegionName TEXT, RegionInfo TEXT,
  NormCoef1 REAL, PsychoactiveCoef1 REAL, NormCoef2 REAL, PsychoactiveCoef2 REAL, NormCoef3 REAL, PsychoactiveCoef3 REAL,
  NormOptCoef1 REAL, PsychoactiveOptCoef1 REAL, NormOptCoef2 REAL, PsychoactiveOptCoef2 REAL, NormOptCoef3 REAL, PsychoactiveOptCoef3 REAL
);
CREATE TABLE ManufacturerLinks (
  uid                  INTEGER PRIMARY KEY,
  DrugId               INTEGER,
  ManufacturerId       INTEGER,
  FormId               INTEGER,
  DosageId             INTEGER,
  PackageId            INTEGER,
  barcode              TEXT,
  itsExactBarcode      INTEGER,
  ruNumber             TEXT,
  MinCost              REAL,
  Sugar                INTEGER,
  ImpactOnAttention    INTEGER,
  Alcohol              INTEGER,
  allowedWhisPregnancy INTEGER,
  Age                  INTEGER,
  AgeMonth             INTEGER,
  OnlyForRecipe        INTEGER,
  RemoveFromSell       INTEGER,
  linkToStore          TEXT,
  ImportantDrug        INTEGER,
  ourMinCostUid        INTEGER
);
CREATE INDEX SymptDrugLinks_SymptomeId ON SymptDrugLinks(SymptomeId);
CREATE INDEX SymptDrugLinks_DrugId ON SymptDrugLinks(DrugId);
CREATE INDEX SymptDrugLinks_SymptType ON SymptDrugLinks(SymptType);
CREATE INDEX StopSymptomLinks_SymptomaticId ON StopSymptomLinks(SymptomaticId);
CREATE INDEX StopSymptomLinks_SymptomeId ON StopSymptomLinks(SymptomeId);
CREATE INDEX AddSymptomLinks_SymptomaticId ON AddSymptomLinks(SymptomaticId);
CREATE INDEX AddSymptomLinks_SymptomeId ON AddSymptomLinks(SymptomeId);
CREATE INDEX Symptomatics_BaseSymptomeId ON Symptomatics(BaseSymptomeId);
CREATE INDEX RegionCostCoefs_RegionName ON RegionCostCoefs(RegionName);
CREATE INDEX CategoryLinks_CategoryId ON CategoryLinks(CategoryId);
CREATE INDEX CategoryLinks_DrugId ON CategoryLinks(DrugId);
CREATE INDEX CategoryClosureTable_CategoryAncestorId ON CategoryClosureTable(CategoryAncestorId);
CREATE INDEX CategoryClosureTable_CategoryDescendantId ON CategoryClosureTable(CategoryDescendantId);
CREATE INDEX ManufacturerLinks_DrugId ON ManufacturerLinks(DrugId);
CREATE INDEX ManufacturerLinks_ManufacturerId ON ManufacturerLinks(ManufacturerId);
CREATE INDEX ManufacturerLinks_FormId ON ManufacturerLinks(FormId);
CREATE INDEX ManufacturerLinks_DosageId ON ManufacturerLinks(DosageId);
CREATE INDEX ManufacturerLinks_PackageId ON ManufacturerLinks(PackageId);
CREATE INDEX RegistrationLinks_RegistrationId ON RegistrationLinks(RegistrationId);
CREATE INDEX RegistrationLinks_DrugId ON RegistrationLinks(DrugId);
CREATE INDEX SubstanceLinks_SubstanceId ON SubstanceLinks(SubstanceId);
CREATE INDEX SubstanceLinks_DrugId ON SubstanceLinks(DrugId);

-- Coefficients are percents per price band (<=50, <=500, >500 roubles); LawController adds Coef and OptCoef of a band.
-- The values are plain placeholders, not official markups.
INSERT INTO RegionCostCoefs VALUES (1, 'г.Москва',
  'Цены на жизненно необходимые препараты в регионе г.Москва пересчитаны с региональными надбавками: до 50 р. — 35%, от 50 до 500 р. — 30%, свыше 500 р. — 20% (психоактивные: 40%, 35%, 25%).',
  20, 25, 18, 22, 12, 15,
  15, 15, 12, 13, 8, 10);
INSERT INTO RegionCostCoefs VALUES (2, 'г.Санкт-Петербург',
  'Цены на жизненно необходимые препараты в регионе г.Санкт-Петербург пересчитаны с региональными надбавками: до 50 р. — 32%, от 50 до 500 р. — 28%, свыше 500 р. — 18% (психоактивные: 38%, 33%, 23%).',
  18, 23, 16, 20, 10, 13,
  14, 15, 12, 13, 8, 10);
