-- Source of Shop_config.db3, the subscription products: the nine ids SubscriptionPopup.getInappForAB builds.
-- length is the free-trial text shown as is in the subscription popup; btn_text is never read.
CREATE TABLE ShopItems (id INTEGER PRIMARY KEY AUTOINCREMENT, inapp_id TEXT, btn_text TEXT, length TEXT);
INSERT INTO ShopItems (inapp_id, btn_text, length) VALUES
  ('com.ixsavik.belbetra.inapp_subs_3days_free_tier1', 'Подписка', '3 дня'),
  ('com.ixsavik.belbetra.inapp_subs_3days_free_tier2', 'Подписка', '3 дня'),
  ('com.ixsavik.belbetra.inapp_subs_3days_free_tier3', 'Подписка', '3 дня'),
  ('com.ixsavik.belbetra.inapp_subs_1week_free_tier1', 'Подписка', '1 неделя'),
  ('com.ixsavik.belbetra.inapp_subs_1week_free_tier2', 'Подписка', '1 неделя'),
  ('com.ixsavik.belbetra.inapp_subs_1week_free_tier3', 'Подписка', '1 неделя'),
  ('com.ixsavik.belbetra.inapp_subs_1month_free_tier1', 'Подписка', '1 месяц'),
  ('com.ixsavik.belbetra.inapp_subs_1month_free_tier2', 'Подписка', '1 месяц'),
  ('com.ixsavik.belbetra.inapp_subs_1month_free_tier3', 'Подписка', '1 месяц');
