-- Schema of the Privitix framework (Privitix), MySQL/MariaDB dialect.
-- Run by Privitix.Install.DB.Module.Install: "--" comments are stripped, statements end with ";"
-- at the end of a line, and "already exists" errors (1050, 1060, 1061, 1091) are ignored.
-- The tables hold what the SQL and the DAO field accessors of 020 read and write. Each table that a
-- DAOItem/DAOList uses as its base table has its id as the first column: DAOItem.ID reads column 0 and
-- DAOBase.OnRowInserted writes SELECT LAST_INSERT_ID() into column 0 after an INSERT.
-- Column types follow the readers: GetDouble needs DOUBLE, GetString a character column,
-- GetUtcDateTime DATETIME (whole seconds; milliseconds live in their own INT columns), GetBool TINYINT.
-- Link tables keep their key columns in the order the code passes to DataTable.Rows.Find.
-- A table has bo_type when its DAOItem does not override BOType: BOItem.Update writes the class name
-- there on insert.

-- Directory: users, groups, applications, sessions ----------------------------------------------

CREATE TABLE `users` (
  `user_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `username` VARCHAR(255) NULL,
  `password` VARCHAR(255) NULL,
  `password_hash` VARCHAR(255) NULL,
  `password_salt` VARCHAR(255) NULL,
  `password_set_date` DATETIME NULL,
  `name` VARCHAR(255) NULL,
  `surname` VARCHAR(255) NULL,
  `email` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `source_address` VARCHAR(255) NULL,
  `created` DATETIME NULL,
  `active` TINYINT NULL DEFAULT 1,
  `driver_id` VARCHAR(255) NULL,
  `user_template_id` INT NULL,
  `default_driver_user_id` INT NULL,
  `original_application_id` INT NULL,
  PRIMARY KEY (`user_id`),
  KEY `ix_users_username` (`username`),
  KEY `ix_users_email` (`email`),
  KEY `ix_users_driver_id` (`driver_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `groups` (
  `group_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `group_name` VARCHAR(255) NULL,
  `group_description` TEXT NULL,
  `application_id` INT NULL,
  `created` DATETIME NULL,
  `public` TINYINT NULL,
  `public_flag` TINYINT NULL,
  PRIMARY KEY (`group_id`),
  KEY `ix_groups_application` (`application_id`, `group_name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- GroupDAOSQL finds rows by (user_id, group_id).
CREATE TABLE `user_groups` (
  `user_id` INT NOT NULL,
  `group_id` INT NOT NULL,
  `group_right_id` INT NULL,
  `admin_right_id` INT NULL,
  `enable_public_tracks` TINYINT NULL,
  PRIMARY KEY (`user_id`, `group_id`),
  KEY `ix_user_groups_group` (`group_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `user_roles` (
  `user_id` INT NOT NULL,
  `role_id` INT NOT NULL,
  PRIMARY KEY (`user_id`, `role_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `group_rights` (
  `group_right_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `group_right_name` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  `enable_public_tracks` TINYINT NULL,
  PRIMARY KEY (`group_right_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `admin_rights` (
  `admin_right_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `admin_right_name` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  PRIMARY KEY (`admin_right_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `applications` (
  `application_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `app_template_id` INT NULL,
  `max_users` INT NULL,
  `expire` DATETIME NULL,
  `password_expire_days` INT NULL,
  `version` VARCHAR(255) NULL,
  `created` DATETIME NULL,
  `activated` DATETIME NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `app_templates` (
  `app_template_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`app_template_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `sessions` (
  `session_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `user_id` INT NULL,
  `device_id` INT NULL,
  `created` DATETIME NULL,
  `expire` DATETIME NULL,
  `timestamp` DATETIME NULL,
  `ipaddress` VARCHAR(255) NULL,
  PRIMARY KEY (`session_id`),
  KEY `ix_sessions_user` (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `activity` (
  `activity_id` INT NOT NULL AUTO_INCREMENT,
  `session_id` INT NULL,
  `application_id` INT NULL,
  `IP` VARCHAR(255) NULL,
  `interface` INT NULL,
  `start` DATETIME NULL,
  `timestamp` DATETIME NULL,
  `start_is_login` TINYINT NULL,
  `logged_out` TINYINT NULL,
  PRIMARY KEY (`activity_id`),
  KEY `ix_activity_session` (`session_id`),
  KEY `ix_activity_application` (`application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `temporary_credential` (
  `temporary_credential_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `user_id` INT NULL,
  `application_id` INT NULL,
  `expire` DATETIME NULL,
  PRIMARY KEY (`temporary_credential_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Referrers (allowed sites per group) ---------------------------------------------------------

CREATE TABLE `referrer` (
  `ref_id` INT NOT NULL AUTO_INCREMENT,
  `ref_url` VARCHAR(1024) NULL,
  PRIMARY KEY (`ref_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `group_referrer` (
  `ref_id` INT NOT NULL,
  `group_id` INT NOT NULL,
  PRIMARY KEY (`ref_id`, `group_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `group_referrer_log` (
  `group_referrer_log_id` INT NOT NULL AUTO_INCREMENT,
  `group_id` INT NULL,
  `ref_id` INT NULL,
  `ref_url` VARCHAR(1024) NULL,
  `hits` BIGINT NULL,
  `time_stamp` DATETIME NULL,
  `created` DATETIME NULL,
  PRIMARY KEY (`group_referrer_log_id`),
  KEY `ix_group_referrer_log_group` (`group_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Settings: one settings row per value, linked to its owner by the *_settings tables ----------------

CREATE TABLE `settings` (
  `setting_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  `value_name` VARCHAR(255) NULL,
  `value_type` VARCHAR(255) NULL,
  `value_data` MEDIUMTEXT NULL,
  `description` TEXT NULL,
  `visible` TINYINT NULL,
  PRIMARY KEY (`setting_id`),
  KEY `ix_settings_name` (`namespace`, `value_name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `site_settings` (
  `setting_id` INT NOT NULL,
  PRIMARY KEY (`setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `app_settings` (
  `application_id` INT NOT NULL,
  `setting_id` INT NOT NULL,
  PRIMARY KEY (`application_id`, `setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `group_settings` (
  `group_id` INT NOT NULL,
  `setting_id` INT NOT NULL,
  PRIMARY KEY (`group_id`, `setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `user_settings` (
  `user_id` INT NOT NULL,
  `setting_id` INT NOT NULL,
  PRIMARY KEY (`user_id`, `setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `userandapp_settings` (
  `user_id` INT NOT NULL,
  `application_id` INT NOT NULL,
  `setting_id` INT NOT NULL,
  PRIMARY KEY (`user_id`, `application_id`, `setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `msg_prov_settings` (
  `msg_prov_id` INT NOT NULL,
  `setting_id` INT NOT NULL,
  PRIMARY KEY (`msg_prov_id`, `setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Property metadata and values ---------------------------------------------------------------

CREATE TABLE `property_meta` (
  `property_meta_id` INT NOT NULL AUTO_INCREMENT,
  `namespace` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `type` VARCHAR(255) NULL,
  `default_value` TEXT NULL,
  PRIMARY KEY (`property_meta_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `property_item` (
  `property_item_id` INT NOT NULL AUTO_INCREMENT,
  `property_meta_id` INT NULL,
  `instance_id` INT NULL,
  `value` TEXT NULL,
  PRIMARY KEY (`property_item_id`),
  KEY `ix_property_item_instance` (`instance_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Attributes (user attributes: attribute + user_attribute) -----------------------------------------

CREATE TABLE `attribute` (
  `attribute_id` INT NOT NULL AUTO_INCREMENT,
  `attribute_name` VARCHAR(255) NULL,
  `attribute_type` VARCHAR(255) NULL,
  `string_value` TEXT NULL,
  `int_value` INT NULL,
  `double_value` DOUBLE NULL,
  `bool_value` TINYINT NULL,
  PRIMARY KEY (`attribute_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `user_attribute` (
  `user_id` INT NOT NULL,
  `attribute_id` INT NOT NULL,
  `server_time_stamp` DATETIME NULL,
  PRIMARY KEY (`user_id`, `attribute_id`),
  KEY `ix_user_attribute_attribute` (`attribute_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Tags (roles) and privileges -------------------------------------------------------------------

CREATE TABLE `tag` (
  `tag_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `tag_name` VARCHAR(255) NULL,
  `tag_description` TEXT NULL,
  `application_id` INT NULL,
  `role_tag_kind` INT NULL,
  `hidden` TINYINT NULL,
  `allow_new_items` TINYINT NULL,
  `always_visible` TINYINT NULL,
  `use_in_geocoding` TINYINT NULL,
  `color` VARCHAR(255) NULL,
  `server_time_stamp` DATETIME NULL,
  `server_time_stamp_ms` INT NULL,
  PRIMARY KEY (`tag_id`),
  KEY `ix_tag_application` (`application_id`, `bo_type`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- TagWriterDAOSQL finds child rows by (tag_id, child id).
CREATE TABLE `tag_users` (
  `tag_id` INT NOT NULL,
  `user_id` INT NOT NULL,
  `server_time_stamp` DATETIME NULL,
  `server_time_stamp_ms` INT NULL,
  PRIMARY KEY (`tag_id`, `user_id`),
  KEY `ix_tag_users_user` (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tag_applications` (
  `tag_id` INT NOT NULL,
  `tagged_application_id` INT NOT NULL,
  PRIMARY KEY (`tag_id`, `tagged_application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tag_commands` (
  `tag_id` INT NOT NULL,
  `gate_command_id` INT NOT NULL,
  PRIMARY KEY (`tag_id`, `gate_command_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `privilege` (
  `privilege_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `category` VARCHAR(255) NULL,
  `managable` TINYINT NULL,
  `tags` TEXT NULL,
  `bo_reader_assembly_name` VARCHAR(255) NULL,
  `bo_reader_type_name` VARCHAR(255) NULL,
  `kind` INT NULL,
  `app_local_objs` TINYINT NULL,
  PRIMARY KEY (`privilege_id`),
  KEY `ix_privilege_name` (`name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `privilege_application` (
  `privilege_id` INT NOT NULL,
  `application_bo_type` VARCHAR(255) NOT NULL,
  PRIMARY KEY (`privilege_id`, `application_bo_type`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tag_privileges` (
  `tag_id` INT NOT NULL,
  `privilege_id` INT NOT NULL,
  PRIMARY KEY (`tag_id`, `privilege_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tag_privileges_obj` (
  `tag_id` INT NOT NULL,
  `privilege_id` INT NOT NULL,
  `obj_id` INT NOT NULL,
  `obj_bo_type` VARCHAR(255) NULL,
  PRIMARY KEY (`tag_id`, `privilege_id`, `obj_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Licences ---------------------------------------------------------------------------------

CREATE TABLE `license` (
  `id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `license_id` VARCHAR(64) NULL,
  `customer_id` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `email` VARCHAR(255) NULL,
  `signature` TEXT NULL,
  `licensed_users` INT NULL,
  `credit` INT NULL,
  `server_id` VARCHAR(255) NULL,
  `version` INT NULL,
  PRIMARY KEY (`id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Install/DB ------------------------------------------------------------------------------

-- `version` itself is created by ModuleDAOMySQL.CreateVersionTable before any script runs.

CREATE TABLE `server_version` (
  `server_version_id` INT NOT NULL AUTO_INCREMENT,
  `version` VARCHAR(255) NULL,
  `installed` DATETIME NULL,
  PRIMARY KEY (`server_version_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Reflection: plug-in types found by TypeManager.RescanLoadableTypes -------------------------------

CREATE TABLE `loadable_type` (
  `type_id` INT NOT NULL AUTO_INCREMENT,
  `assembly_name` VARCHAR(255) NULL,
  `type_name` VARCHAR(255) NULL,
  `type_description` TEXT NULL,
  `base_type_name` VARCHAR(255) NULL,
  `base_type_description` TEXT NULL,
  `version` VARCHAR(64) NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`type_id`),
  KEY `ix_loadable_type_name` (`type_name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Link items, object events, archiving -------------------------------------------------------

CREATE TABLE `link_item` (
  `link_item_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `string_id` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  PRIMARY KEY (`link_item_id`),
  KEY `ix_link_item_string_id` (`string_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `link_type` (
  `link_type_id` INT NOT NULL AUTO_INCREMENT,
  `assembly_name` VARCHAR(255) NULL,
  `type_name` VARCHAR(255) NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`link_type_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `obj_publisher_subscriber` (
  `obj_publisher_subscriber_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `pub_id` INT NULL,
  `pub_type_name` VARCHAR(255) NULL,
  `pub_assembly_name` VARCHAR(255) NULL,
  `sub_id` INT NULL,
  `sub_type_name` VARCHAR(255) NULL,
  `sub_assembly_name` VARCHAR(255) NULL,
  `operation` VARCHAR(255) NULL,
  PRIMARY KEY (`obj_publisher_subscriber_id`),
  KEY `ix_ops_pub` (`pub_type_name`, `pub_id`),
  KEY `ix_ops_sub` (`sub_type_name`, `sub_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `archiving_guid_resolver` (
  `archiving_guid_resolver_id` INT NOT NULL AUTO_INCREMENT,
  `guid` VARCHAR(64) NULL,
  `asker_guid` VARCHAR(64) NULL,
  `resolver_type` VARCHAR(255) NULL,
  PRIMARY KEY (`archiving_guid_resolver_id`),
  KEY `ix_agr_guid` (`guid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `archive_object` (
  `archive_object_id` INT NOT NULL AUTO_INCREMENT,
  `guid` VARCHAR(64) NULL,
  `object_id` INT NULL,
  `object_type` VARCHAR(255) NULL,
  `revision` INT NULL,
  PRIMARY KEY (`archive_object_id`),
  KEY `ix_archive_object_object` (`object_id`, `object_type`),
  KEY `ix_archive_object_guid` (`guid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Templating ------------------------------------------------------------------------------

CREATE TABLE `template` (
  `template_id` INT NOT NULL AUTO_INCREMENT,
  `parent_id` INT NULL,
  `template_guid` VARCHAR(64) NULL,
  `template_version` INT NULL,
  `revision` INT NULL,
  `object_id` INT NULL,
  `object_type` VARCHAR(255) NULL,
  `original` TINYINT NULL,
  `readonly` TINYINT NULL,
  `deleted` TINYINT NULL,
  `partial` TINYINT NULL,
  `hidden` TINYINT NULL,
  `ref_count` INT NULL DEFAULT 0,
  PRIMARY KEY (`template_id`),
  KEY `ix_template_object` (`object_id`, `object_type`),
  KEY `ix_template_guid` (`template_guid`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `partial_template_merge` (
  `partial_template_merge_id` INT NOT NULL AUTO_INCREMENT,
  `target_template_id` INT NULL,
  `target_template_guid` VARCHAR(64) NULL,
  `partial_template_id` INT NULL,
  `partial_template_guid` VARCHAR(64) NULL,
  `reference_guid` VARCHAR(64) NULL,
  PRIMARY KEY (`partial_template_merge_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Localization --------------------------------------------------------------------------------

CREATE TABLE `localization_language` (
  `language_id` INT NOT NULL AUTO_INCREMENT,
  `language_name` VARCHAR(255) NULL,
  `language_guid` VARCHAR(64) NULL,
  `language_based_on` VARCHAR(64) NULL,
  `local` TINYINT NULL,
  `application_id` INT NULL,
  `author` VARCHAR(255) NULL,
  `note` TEXT NULL,
  PRIMARY KEY (`language_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `localization_translation` (
  `translation_id` INT NOT NULL AUTO_INCREMENT,
  `language_id` INT NULL,
  `module` VARCHAR(255) NULL,
  `key_phrase` TEXT NULL,
  `translation` TEXT NULL,
  `client` TINYINT NULL,
  `server` TINYINT NULL,
  PRIMARY KEY (`translation_id`),
  KEY `ix_translation_language` (`language_id`, `module`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Geo: locations (points of interest) and geocoding -----------------------------------------------

CREATE TABLE `location_category` (
  `location_category_id` INT NOT NULL AUTO_INCREMENT,
  `category_name` VARCHAR(255) NULL,
  `custom_field_template_id` INT NULL,
  PRIMARY KEY (`location_category_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `location` (
  `location_id` INT NOT NULL AUTO_INCREMENT,
  `lon` DOUBLE NULL,
  `lat` DOUBLE NULL,
  `hid` BIGINT NULL,
  `country_name` VARCHAR(255) NULL,
  `city_name` VARCHAR(255) NULL,
  `postal_code_number` VARCHAR(255) NULL,
  `street_name` VARCHAR(255) NULL,
  `street_number` VARCHAR(255) NULL,
  `street_box` VARCHAR(255) NULL,
  `address` VARCHAR(1024) NULL,
  `administrative_area_name` VARCHAR(255) NULL,
  `sub_administrative_area_name` VARCHAR(1024) NULL,
  `point_of_interest` VARCHAR(1024) NULL,
  `description` TEXT NULL,
  `location_category_id` INT NULL,
  `revision` DATETIME NULL,
  PRIMARY KEY (`location_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- location_id first: after an INSERT, DAOBase.OnRowInserted writes LAST_INSERT_ID() (the location just
-- saved) into column 0.
CREATE TABLE `user_location` (
  `location_id` INT NOT NULL,
  `user_id` INT NOT NULL,
  PRIMARY KEY (`user_id`, `location_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geocoder` (
  `geocoder_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`geocoder_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geocoder_provider` (
  `geocoder_provider_id` INT NOT NULL AUTO_INCREMENT,
  `geocoder_id` INT NULL,
  `type_id` INT NULL,
  `priority` INT NULL,
  `provider_url` VARCHAR(1024) NULL,
  PRIMARY KEY (`geocoder_provider_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geocoder_application` (
  `geocoder_id` INT NOT NULL,
  `application_id` INT NOT NULL,
  PRIMARY KEY (`geocoder_id`, `application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geocoder_cache` (
  `geocoder_cache_id` INT NOT NULL AUTO_INCREMENT,
  `geocoder_provider_id` INT NULL,
  `lon_lat_hash` BIGINT NULL,
  `language_key` VARCHAR(64) NULL,
  `lon` DOUBLE NULL,
  `lat` DOUBLE NULL,
  `country_name` VARCHAR(255) NULL,
  `city_name` VARCHAR(255) NULL,
  `postal_code_number` VARCHAR(255) NULL,
  `street_name` VARCHAR(255) NULL,
  `street_number` VARCHAR(255) NULL,
  `street_box` VARCHAR(255) NULL,
  `address` VARCHAR(1024) NULL,
  `administrative_area_name` VARCHAR(255) NULL,
  `sub_administrative_area_name` VARCHAR(1024) NULL,
  PRIMARY KEY (`geocoder_cache_id`),
  KEY `ix_geocoder_cache_hash` (`lon_lat_hash`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Messaging: providers, their queues and messages; command queues -----------------------------------

CREATE TABLE `message_provider` (
  `msg_prov_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `msg_prov_name` VARCHAR(255) NULL,
  `enabled` TINYINT NULL DEFAULT 0,
  `deleted` TINYINT NULL DEFAULT 0,
  `created` DATETIME NULL,
  `url` VARCHAR(1024) NULL,
  `username` VARCHAR(255) NULL,
  `password` VARCHAR(255) NULL,
  `call_interval` INT NULL,
  `call_timeout` INT NULL,
  `timeout` INT NULL,
  `custom_long` BIGINT NULL,
  `custom_string` TEXT NULL,
  `route_label` VARCHAR(255) NULL,
  `default_provider` TINYINT NULL,
  `execution_order` INT NULL,
  PRIMARY KEY (`msg_prov_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `provider_message_queue` (
  `provider_message_queue_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `msg_prov_id` INT NULL,
  PRIMARY KEY (`provider_message_queue_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `provider_message` (
  `provider_message_id` BIGINT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `queue_id` INT NULL,
  `delivery_status` INT NULL,
  `outgoing` TINYINT NULL,
  `transport` VARCHAR(255) NULL,
  `client_address` VARCHAR(255) NULL,
  `client_device_id` INT NULL,
  `client_user_id` INT NULL,
  `sender_user_id` INT NULL,
  `message` MEDIUMTEXT NULL,
  `timestamp_client` DATETIME NULL,
  `timestamp_queued` DATETIME NULL,
  `timestamp_delivered` DATETIME NULL,
  `timestamp_last_try` DATETIME NULL,
  `retry_count` INT NULL,
  `error_desc` TEXT NULL,
  PRIMARY KEY (`provider_message_id`),
  KEY `ix_provider_message_queue` (`queue_id`, `delivery_status`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `cmd_queue` (
  `cmd_queue_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `device_id` INT NULL,
  `latest_item_id` BIGINT NULL,
  PRIMARY KEY (`cmd_queue_id`),
  KEY `ix_cmd_queue_device` (`device_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Message fields: namespaces, fields and the device field dictionaries (mappers) --------------------

CREATE TABLE `msg_namespace` (
  `msg_ns_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `protocol_id` VARCHAR(255) NULL,
  PRIMARY KEY (`msg_ns_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- No code creates the server's own namespace "WelmeRel" (MessageNamespace.GetDefaultNamespace, protocol
-- WelmeRel), but the loadables' Install steps (LinkLoadable, the reference device definitions) load it.
INSERT INTO `msg_namespace` (`name`, `description`, `protocol_id`) SELECT 'WelmeRel', 'WelmeRel server messages', 'WelmeRel' FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM `msg_namespace` WHERE `name` = 'WelmeRel');

-- MessageFieldReader.ReaderToMessageField reads the first nine columns by position, in this order.
CREATE TABLE `msg_field` (
  `msg_field_id` INT NOT NULL AUTO_INCREMENT,
  `msg_ns_id` INT NULL,
  `type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `unit_name` VARCHAR(255) NULL,
  `localization_key` VARCHAR(255) NULL,
  `kind` VARCHAR(255) NULL,
  `name_localization_key` VARCHAR(255) NULL,
  `deleted` TINYINT NULL,
  `bo_type` VARCHAR(255) NULL,
  PRIMARY KEY (`msg_field_id`),
  KEY `ix_msg_field_ns` (`msg_ns_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Nor does any code create the default fields of that namespace. Device definitions (061's reference
-- devices, the drivers) map their own fields onto them by name (MessageFieldReader.FindMessageField(name,
-- MessageNamespace.GetDefaultNamespace())), and Protocol.AddDefaultMessageFields records Speed in m/s.
INSERT INTO `msg_field` (`msg_ns_id`, `type`, `name`, `description`, `unit_name`, `localization_key`, `name_localization_key`, `deleted`)
SELECT ns.`msg_ns_id`, f.`type`, f.`name`, f.`name`, f.`unit_name`, f.`name`, f.`name`, 0
FROM `msg_namespace` ns
JOIN (SELECT 'System.Boolean' AS `type`, 'SOS' AS `name`, 'bool' AS `unit_name`
  UNION ALL SELECT 'System.Boolean', 'Low Battery', 'bool'
  UNION ALL SELECT 'System.Boolean', 'Ignition', 'bool'
  UNION ALL SELECT 'System.Boolean', 'PowerOn', 'bool'
  UNION ALL SELECT 'System.Boolean', 'PowerOff', 'bool'
  UNION ALL SELECT 'System.Double', 'Speed', 'm/s'
  UNION ALL SELECT 'System.Double', 'BatteryLevel', ''
  UNION ALL SELECT 'System.Double', 'Battery Voltage', 'V'
  UNION ALL SELECT 'System.Double', 'Odometer', 'm'
  UNION ALL SELECT 'System.Double', 'OdometerAcc', 'm'
  UNION ALL SELECT 'System.String', 'ChatMessage', ''
  UNION ALL SELECT 'System.String', 'JobAssignmentState', ''
  UNION ALL SELECT 'System.String', 'EventCode', ''
  UNION ALL SELECT 'System.String', 'PictureName', '') f
WHERE ns.`name` = 'WelmeRel'
  AND NOT EXISTS (SELECT 1 FROM `msg_field` m WHERE m.`msg_ns_id` = ns.`msg_ns_id` AND m.`name` = f.`name`);

CREATE TABLE `msg_field_dictionary` (
  `msg_field_dict_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `group_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`msg_field_dict_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `msg_field_dictionary_entry` (
  `entry_id` INT NOT NULL AUTO_INCREMENT,
  `msg_field_dict_id` INT NULL,
  `in_msg_field_id` INT NULL,
  `out_msg_field_id` INT NULL,
  `multiplicator` DOUBLE NULL,
  `multiplicator_formula` TEXT NULL,
  `constant` DOUBLE NULL,
  `enabled` TINYINT NULL,
  `save_with_pos` TINYINT NULL,
  `save_changes_only` TINYINT NULL,
  PRIMARY KEY (`entry_id`),
  KEY `ix_mfde_dict` (`msg_field_dict_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `msg_field_dictionary_script` (
  `script_id` INT NOT NULL AUTO_INCREMENT,
  `msg_field_dict_id` INT NULL,
  `out_msg_field_id` INT NULL,
  `script` MEDIUMTEXT NULL,
  PRIMARY KEY (`script_id`),
  KEY `ix_mfds_dict` (`msg_field_dict_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `msg_field_dictionary_trip_definition` (
  `trip_definition_id` INT NOT NULL AUTO_INCREMENT,
  `msg_field_dict_id` INT NULL,
  `out_msg_field_id` INT NULL,
  `trip_definition_type` VARCHAR(255) NULL,
  `extended_idle` TINYINT NULL,
  `min_idle_time` INT NULL,
  PRIMARY KEY (`trip_definition_id`),
  KEY `ix_mfdt_dict` (`msg_field_dict_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Scheduler -----------------------------------------------------------------------------------

CREATE TABLE `scheduler` (
  `scheduler_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `scheduler_name` VARCHAR(255) NULL,
  PRIMARY KEY (`scheduler_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `scheduler_task` (
  `scheduler_task_id` INT NOT NULL AUTO_INCREMENT,
  `scheduler_id` INT NULL,
  `task_name` VARCHAR(255) NULL,
  `task_group` VARCHAR(255) NULL,
  `task_assembly_name` VARCHAR(255) NULL,
  `task_type_name` VARCHAR(255) NULL,
  `exec_count` INT NULL,
  `last_exec_time_stamp` DATETIME NULL,
  `next_exec_time_stamp` DATETIME NULL,
  `state` INT NULL,
  PRIMARY KEY (`scheduler_task_id`),
  KEY `ix_scheduler_task_scheduler` (`scheduler_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `scheduler_task_trigger` (
  `scheduler_task_trigger_id` INT NOT NULL AUTO_INCREMENT,
  `scheduler_task_id` INT NULL,
  `trigger_assembly_name` VARCHAR(255) NULL,
  `trigger_type_name` VARCHAR(255) NULL,
  `trigger_data` MEDIUMTEXT NULL,
  PRIMARY KEY (`scheduler_task_trigger_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `scheduler_task_parameter` (
  `scheduler_task_parameter_id` INT NOT NULL AUTO_INCREMENT,
  `scheduler_task_id` INT NULL,
  `parameter_name` VARCHAR(255) NULL,
  `parameter_assembly_name` VARCHAR(255) NULL,
  `parameter_type_name` VARCHAR(255) NULL,
  `parameter_data` MEDIUMTEXT NULL,
  PRIMARY KEY (`scheduler_task_parameter_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Web: script plug-ins, page plug-ins, layout controls, workspaces ------------------------------------

CREATE TABLE `script_plugin` (
  `script_plugin_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `category` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `file_path` VARCHAR(1024) NULL,
  `version` VARCHAR(64) NULL,
  `load_order` INT NULL,
  `activator_assembly_name` VARCHAR(255) NULL,
  `activator_type_name` VARCHAR(255) NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  `mobile_enabled` TINYINT NULL,
  PRIMARY KEY (`script_plugin_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_plugin_application` (
  `script_plugin_id` INT NOT NULL,
  `application_id` INT NOT NULL,
  PRIMARY KEY (`script_plugin_id`, `application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_page` (
  `script_page_id` INT NOT NULL AUTO_INCREMENT,
  `script_plugin_id` INT NULL,
  `application_bo_type` VARCHAR(255) NULL,
  `page_name` VARCHAR(255) NULL,
  PRIMARY KEY (`script_page_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_file` (
  `script_file_id` INT NOT NULL AUTO_INCREMENT,
  `script_plugin_id` INT NULL,
  `url` VARCHAR(1024) NULL,
  `language` VARCHAR(64) NULL,
  `load_order` INT NULL,
  PRIMARY KEY (`script_file_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_service` (
  `script_service_id` INT NOT NULL AUTO_INCREMENT,
  `script_plugin_id` INT NULL,
  `url` VARCHAR(1024) NULL,
  `namespace` VARCHAR(255) NULL,
  `method` VARCHAR(255) NULL,
  PRIMARY KEY (`script_service_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_privilege` (
  `script_privilege_id` INT NOT NULL AUTO_INCREMENT,
  `script_plugin_id` INT NULL,
  `privilege_id` INT NULL,
  PRIMARY KEY (`script_privilege_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `flag_notifier_operation` (
  `flag_notifier_operation_id` INT NOT NULL AUTO_INCREMENT,
  `operation_name` VARCHAR(255) NULL,
  PRIMARY KEY (`flag_notifier_operation_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_flag_notifier_operation` (
  `script_flag_notifier_operation_id` INT NOT NULL AUTO_INCREMENT,
  `script_plugin_id` INT NULL,
  `flag_notifier_operation_id` INT NULL,
  PRIMARY KEY (`script_flag_notifier_operation_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `page_plugin` (
  `page_plugin_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `application_bo_type` VARCHAR(255) NULL,
  `version` VARCHAR(64) NULL,
  `virtual_path` VARCHAR(1024) NULL,
  PRIMARY KEY (`page_plugin_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `layout_control` (
  `layout_control_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `privilege_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`layout_control_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `workspace` (
  `workspace_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `user_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `state` MEDIUMTEXT NULL,
  `shared` TINYINT NULL,
  PRIMARY KEY (`workspace_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
