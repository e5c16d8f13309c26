-- The public host name of the site (site setting URI_HOSTNAME of namespace welmerelserver), written while it is
-- missing or empty; the service's own install of the setting keeps an existing value.
UPDATE `settings` SET `value_data` = '@FRONT@'
WHERE `namespace` = 'welmerelserver' AND `value_name` = 'URI_HOSTNAME' AND (`value_data` IS NULL OR `value_data` = '');
INSERT INTO `settings` (`bo_type`, `namespace`, `value_name`, `value_type`, `value_data`, `visible`)
SELECT 'Privitix.Directory.SiteSettings', 'welmerelserver', 'URI_HOSTNAME', 'System.String', '@FRONT@', 0 FROM DUAL
WHERE NOT EXISTS (SELECT 1 FROM `settings` WHERE `namespace` = 'welmerelserver' AND `value_name` = 'URI_HOSTNAME');
INSERT INTO `site_settings` (`setting_id`)
SELECT s.`setting_id` FROM `settings` s
WHERE s.`namespace` = 'welmerelserver' AND s.`value_name` = 'URI_HOSTNAME'
AND NOT EXISTS (SELECT 1 FROM `site_settings` ss WHERE ss.`setting_id` = s.`setting_id`);
