-- Source of LinesBelbetra.db3, the UI strings read by Localization.localize (DATA.md §3.1).
-- Left empty: a missing key is shown as the key itself, and the string.Format templates (str_cost_label, str_stop_*_info) do not throw on a bare key.
CREATE TABLE TextsStringTable (key TEXT PRIMARY KEY, value TEXT);
