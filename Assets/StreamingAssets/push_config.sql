-- Source of push_config.db3, the tip templates UserExpiriensNotifScheduler fills with string.Format.
-- Search and review tips are date-free (one a day, time_minutes after midnight of the next free day);
-- storage tips set their own dates (residue: every 7 days, repeats times; expiry: 30/14/7 days before) at time_minutes.
CREATE TABLE PushInfos (id INTEGER PRIMARY KEY AUTOINCREMENT, push_type TEXT, push_text TEXT, repeats INTEGER, is_date_free INTEGER, time_minutes INTEGER);
INSERT INTO PushInfos (push_type, push_text, repeats, is_date_free, time_minutes) VALUES
  ('notyf_category_search', 'Вы искали препараты в категории «{0}». Цены в ней начинаются от {1}', 1, 1, 720),
  ('notyf_drug_search', 'Вы искали {0}. Аналоги этого препарата можно купить от {1}', 1, 1, 720),
  ('notyf_favorite_add', 'Вы добавили {0} в избранное. Аналоги по действующему веществу стоят от {1}', 1, 1, 720),
  ('notyf_storage_count', 'В аптечке осталось {1} шт. препарата {0}. Не забудьте пополнить запас', 2, 0, 720),
  ('notyf_exparation_date', 'Скоро истекает срок годности препарата {0}. Проверьте аптечку', 1, 0, 720),
  ('notyf_create_review_for_drug_add', 'Помог ли вам препарат {0}? Оставьте отзыв, он поможет другим', 1, 1, 720);
