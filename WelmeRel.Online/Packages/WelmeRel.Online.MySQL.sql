-- Schema of the gateway server core (WelmeRel.Online), MySQL/MariaDB dialect. Installed after the
-- Privitix module (020), whose tables it joins (users, groups, tag, loadable_type, msg_field ...).
-- Run by Privitix.Install.DB.Module.Install: "--" comments are stripped, statements end with ";"
-- at the end of a line, and "already exists" errors (1050, 1060, 1061, 1091) are ignored.
-- Same conventions as Privitix.MySQL.sql: the id of a DAO base table is its first column (DAOItem.ID,
-- LAST_INSERT_ID), GetDouble columns are DOUBLE, GetString columns are character columns, timestamps
-- are DATETIME with the milliseconds in their own INT column, flags are TINYINT, link tables keep
-- their key columns in the order the code passes to DataTable.Rows.Find, and a table has bo_type when
-- its DAOItem does not override BOType (BOItem.Update writes the class name there on insert).
-- Plug-in instance tables (listener, notifier, gate_command, ...) carry the type_id of their
-- loadable_type row; their rows are written by the plug-ins' Install() after the type scan.

-- Devices, device definitions and protocols ----------------------------------------------------

-- The device DAO keeps the last position as a track point (DAOBase.SetTrackPoint on a pooled DAO
-- writes time_stamp, milliseconds, longitude, latitude, altitude, ground_speed, heading and valid).
CREATE TABLE `device` (
  `device_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `owner_id` INT NULL,
  `device_name` VARCHAR(255) NULL,
  `dev_def_id` INT NULL,
  `imei` VARCHAR(255) NULL,
  `phone_number` VARCHAR(255) NULL,
  `email` VARCHAR(255) NULL,
  `protocol_id` VARCHAR(255) NULL,
  `protocol_version_id` INT NULL,
  `msg_field_dict_id` INT NULL,
  `device_settings_profile_id` INT NULL,
  `mobile_network_id` INT NULL,
  `hide_position` TINYINT NULL,
  `proximity` DOUBLE NULL,
  `last_ip` VARCHAR(255) NULL,
  `last_port` INT NULL,
  `static_ip` VARCHAR(255) NULL,
  `static_port` INT NULL,
  `apn` VARCHAR(255) NULL,
  `gprs_username` VARCHAR(255) NULL,
  `gprs_password` VARCHAR(255) NULL,
  `device_password` VARCHAR(255) NULL,
  `outgoing_transport` VARCHAR(255) NULL,
  `track_data_id` BIGINT NULL,
  `time_stamp` DATETIME NULL,
  `milliseconds` INT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `valid` TINYINT NULL,
  `created` DATETIME NULL,
  PRIMARY KEY (`device_id`),
  KEY `ix_device_owner` (`owner_id`),
  KEY `ix_device_imei` (`imei`),
  KEY `ix_device_phone` (`phone_number`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `device_def` (
  `dev_def_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `device_name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `msg_ns_id` INT NULL,
  `template_msg_field_dict_id` INT NULL,
  `upgradable` TINYINT NULL,
  `guid` VARCHAR(64) NULL,
  `track_filter_settings_guid` VARCHAR(64) NULL,
  PRIMARY KEY (`dev_def_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `device_def_field` (
  `dev_def_id` INT NOT NULL,
  `msg_field_id` INT NOT NULL,
  `save_changes_only` TINYINT NULL,
  PRIMARY KEY (`dev_def_id`, `msg_field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `device_def_meta_field` (
  `device_def_meta_field_id` INT NOT NULL AUTO_INCREMENT,
  `dev_def_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `value_type` VARCHAR(255) NULL,
  `value` TEXT NULL,
  PRIMARY KEY (`device_def_meta_field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `device_def_gate_command` (
  `dev_def_id` INT NOT NULL,
  `gate_command_id` INT NOT NULL,
  `alias_id` INT NULL,
  `transport` VARCHAR(255) NULL,
  PRIMARY KEY (`dev_def_id`, `gate_command_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `device_def_msg_field_dictionary` (
  `dev_def_id` INT NOT NULL,
  `msg_field_dict_id` INT NOT NULL,
  PRIMARY KEY (`dev_def_id`, `msg_field_dict_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `device_settings_profile` (
  `device_settings_profile_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `dev_def_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `template` MEDIUMTEXT NULL,
  `transport` VARCHAR(255) NULL,
  PRIMARY KEY (`device_settings_profile_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `onewire` (
  `onewire_id` INT NOT NULL AUTO_INCREMENT,
  `device_id` INT NULL,
  `device_definition_id` INT NULL,
  `variable_name` VARCHAR(255) NULL,
  `one_wire_id` VARCHAR(255) NULL,
  PRIMARY KEY (`onewire_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- protocol_id is the protocol's name string (e.g. 'WelmeRel'), set by the listeners.
CREATE TABLE `protocol` (
  `protocol_id` VARCHAR(255) NOT NULL,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `adapter_bo_type` VARCHAR(255) NULL,
  PRIMARY KEY (`protocol_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `protocol_version` (
  `protocol_version_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `protocol_id` VARCHAR(255) NULL,
  `client_name` VARCHAR(255) NULL,
  `major_version` INT NULL,
  `minor_version` INT NULL,
  PRIMARY KEY (`protocol_version_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `mobile_network` (
  `mobile_network_id` INT NOT NULL AUTO_INCREMENT,
  `country` VARCHAR(255) NULL,
  `operator` VARCHAR(255) NULL,
  `username` VARCHAR(255) NULL,
  `password` VARCHAR(255) NULL,
  `apn` VARCHAR(255) NULL,
  `dns1` VARCHAR(255) NULL,
  `dns2` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`mobile_network_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `country` (
  `country_id` INT NOT NULL AUTO_INCREMENT,
  `country` VARCHAR(255) NULL,
  PRIMARY KEY (`country_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Gate users (position state of each user/unit), views, user templates -----------------------------

-- user_id is users.user_id (one row per user), not generated here.
CREATE TABLE `gate_user` (
  `user_id` INT NOT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `calculated_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `time_stamp` DATETIME NULL,
  `server_time_stamp` DATETIME NULL,
  `device_activity` DATETIME NULL,
  `delay` INT NULL,
  `last_transport` VARCHAR(255) NULL,
  PRIMARY KEY (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_view` (
  `gate_view_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `view_name` VARCHAR(255) NULL,
  `view_description` TEXT NULL,
  `status_filter` INT NULL,
  `match_all_tags` TINYINT NULL,
  PRIMARY KEY (`gate_view_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ViewWriterDAOSQL finds rows by (gate_view_id, tag_id).
CREATE TABLE `gate_view_tags` (
  `gate_view_id` INT NOT NULL,
  `tag_id` INT NOT NULL,
  PRIMARY KEY (`gate_view_id`, `tag_id`),
  KEY `ix_gate_view_tags_tag` (`tag_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `user_template` (
  `user_template_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `template_name` VARCHAR(255) NULL,
  `access_mask` TINYINT NULL,
  PRIMARY KEY (`user_template_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `user_template_item` (
  `user_template_item_id` INT NOT NULL AUTO_INCREMENT,
  `user_template_id` INT NULL,
  `field_id` VARCHAR(255) NULL,
  `visible` TINYINT NULL,
  `required` TINYINT NULL,
  `default_value` TEXT NULL,
  PRIMARY KEY (`user_template_item_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `sms_proxy` (
  `sms_proxy_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `owner_id` INT NULL,
  `phone_number` VARCHAR(255) NULL,
  `enabled` TINYINT NULL,
  PRIMARY KEY (`sms_proxy_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `sms_proxy_queue` (
  `sms_proxy_id` INT NOT NULL,
  `bo_type` VARCHAR(255) NULL,
  `provider_message_queue_id` INT NOT NULL,
  PRIMARY KEY (`sms_proxy_id`, `provider_message_queue_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `outgoing_web_service` (
  `outgoing_web_service_id` INT NOT NULL AUTO_INCREMENT,
  `namespace` VARCHAR(255) NULL,
  `url` VARCHAR(1024) NULL,
  `username` VARCHAR(255) NULL,
  `password` VARCHAR(255) NULL,
  `call_interval` DOUBLE NULL,
  `custom_string` TEXT NULL,
  `custom_long` BIGINT NULL,
  `timeout` INT NULL,
  PRIMARY KEY (`outgoing_web_service_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `failed_login` (
  `failed_login_id` INT NOT NULL AUTO_INCREMENT,
  `failed_login_date` DATETIME NULL,
  `domain` VARCHAR(255) NULL,
  `username` VARCHAR(255) NULL,
  `password` VARCHAR(255) NULL,
  `protocol_string_id` VARCHAR(255) NULL,
  `port` INT NULL,
  `transport` VARCHAR(255) NULL,
  `client_address` VARCHAR(255) NULL,
  PRIMARY KEY (`failed_login_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Plug-in instances: listeners, service plug-ins, application definitions --------------------------

CREATE TABLE `listener` (
  `listener_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `enabled` TINYINT NULL DEFAULT 0,
  `server_address` VARCHAR(255) NULL,
  `server_port` INT NULL,
  PRIMARY KEY (`listener_id`),
  KEY `ix_listener_type` (`type_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `listener_conn_test` (
  `listener_conn_test_id` INT NOT NULL AUTO_INCREMENT,
  `listener_id` INT NULL,
  `last_conn_test_date` DATETIME NULL,
  `conn_test_success` TINYINT NULL,
  PRIMARY KEY (`listener_conn_test_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `service_plugin` (
  `service_plugin_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `enabled` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`service_plugin_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `application_def` (
  `application_def_id` INT NOT NULL AUTO_INCREMENT,
  `type_id` INT NULL,
  `application_def_name` VARCHAR(255) NULL,
  `application_def_description` TEXT NULL,
  PRIMARY KEY (`application_def_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Commands: definitions, queue items and their arguments, template steps ----------------------------

CREATE TABLE `gate_command` (
  `gate_command_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `enabled` TINYINT NULL DEFAULT 1,
  `outgoing` TINYINT NULL,
  `special` TINYINT NULL,
  `failure_notification_enabled` TINYINT NULL,
  PRIMARY KEY (`gate_command_id`),
  KEY `ix_gate_command_name` (`name`, `namespace`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `cmd_queue_item` (
  `cmd_queue_item_id` BIGINT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `queue_id` INT NULL,
  `delivery_status` INT NULL,
  `outgoing` TINYINT NULL,
  `client_device_id` INT NULL,
  `client_user_id` INT NULL,
  `sender_user_id` INT NULL,
  `application_id` INT NULL,
  `gate_command_id` INT NULL,
  `gate_command_name` VARCHAR(255) NULL,
  `step_current` INT NULL,
  `step_max` INT NULL,
  `step_desc` TEXT NULL,
  `custom_state` MEDIUMTEXT NULL,
  `guaranteed` TINYINT NULL DEFAULT 0,
  `timestamp_client` DATETIME NULL,
  `timestamp_queued` DATETIME NULL,
  `timestamp_delivered` DATETIME NULL,
  `timestamp_last_try` DATETIME NULL,
  `retry_count` INT NULL,
  `error_desc` TEXT NULL,
  PRIMARY KEY (`cmd_queue_item_id`),
  KEY `ix_cmd_queue_item_queue` (`queue_id`, `client_device_id`, `delivery_status`),
  KEY `ix_cmd_queue_item_user` (`client_user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `cmd_arg` (
  `cmd_arg_id` BIGINT NOT NULL AUTO_INCREMENT,
  `cmd_queue_item_id` BIGINT NULL,
  `sentence` TEXT NULL,
  `sentence_index` INT NULL,
  PRIMARY KEY (`cmd_arg_id`),
  KEY `ix_cmd_arg_item` (`cmd_queue_item_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `template_cmd_step` (
  `template_cmd_step_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `gate_command_id` INT NULL,
  `template` MEDIUMTEXT NULL,
  `transport` VARCHAR(255) NULL,
  `step_description` TEXT NULL,
  `ack_regex` TEXT NULL,
  `ack_transport` VARCHAR(255) NULL,
  `ack_timeout` INT NULL,
  `ack_timeout_action` VARCHAR(255) NULL,
  `ack_timeout_retry` INT NULL,
  `queue_execute_mode` INT NULL,
  PRIMARY KEY (`template_cmd_step_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Message providers: routing configuration ------------------------------------------------------

CREATE TABLE `message_provider_email_route` (
  `msg_prov_email_route_id` INT NOT NULL AUTO_INCREMENT,
  `msg_prov_id` INT NULL,
  `conf_type` INT NULL,
  `conf_value` VARCHAR(1024) NULL,
  PRIMARY KEY (`msg_prov_email_route_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `message_provider_sms_route` (
  `msg_prov_sms_route_id` INT NOT NULL AUTO_INCREMENT,
  `msg_prov_id` INT NULL,
  `conf_type` INT NULL,
  `conf_value` VARCHAR(1024) NULL,
  PRIMARY KEY (`msg_prov_sms_route_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `message_quota` (
  `message_quota_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `message_type` VARCHAR(255) NULL,
  `sent_count` INT NULL,
  `timestamp` DATETIME NULL,
  `notification_sent` TINYINT NULL,
  PRIMARY KEY (`message_quota_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `spam_block_history` (
  `spam_block_history_id` INT NOT NULL AUTO_INCREMENT,
  `recipient_user_id` INT NULL,
  `outgoing_item_type` VARCHAR(255) NULL,
  `notification_timestamp` DATETIME NULL,
  PRIMARY KEY (`spam_block_history_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Tracks: track info, track data (v4, v5, v6), recorders, post-processing ---------------------------

CREATE TABLE `track_category` (
  `track_category_id` VARCHAR(255) NOT NULL,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `virtual` TINYINT NULL,
  `inherited` TINYINT NULL,
  PRIMARY KEY (`track_category_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- No code creates track categories, but track_info readers JOIN track_category, so the categories
-- the code assigns itself must exist: '_main' (GateUser, TrackStorageInfo), '_buffered' (TrackRecorder)
-- and '_driver' (virtual driver tracks, VirtualTrackPostProcessor).
INSERT IGNORE INTO `track_category` (`track_category_id`, `name`, `description`, `virtual`, `inherited`) VALUES ('_main', 'Main', 'Main track', 0, 0), ('_buffered', 'Buffered', 'Positions the device buffered', 0, 0), ('_driver', 'Driver', 'Virtual track of a driver', 1, 0);

CREATE TABLE `track_info` (
  `track_info_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `owner_id` INT NULL,
  `parent_owner_id` INT NULL,
  `parent_track_info_id` INT NULL,
  `track_category_id` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `min_longitude` DOUBLE NULL,
  `max_longitude` DOUBLE NULL,
  `min_latitude` DOUBLE NULL,
  `max_latitude` DOUBLE NULL,
  `min_altitude` DOUBLE NULL,
  `max_altitude` DOUBLE NULL,
  `min_time_stamp` DATETIME NULL,
  `min_milliseconds` INT NULL,
  `max_time_stamp` DATETIME NULL,
  `max_milliseconds` INT NULL,
  `start_longitude` DOUBLE NULL,
  `start_latitude` DOUBLE NULL,
  `end_longitude` DOUBLE NULL,
  `end_latitude` DOUBLE NULL,
  `total_distance` DOUBLE NULL,
  `dirty_count` INT NULL DEFAULT 0,
  `dirty_time_stamp` DATETIME NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`track_info_id`),
  KEY `ix_track_info_owner` (`owner_id`, `min_time_stamp`),
  KEY `ix_track_info_parent` (`parent_track_info_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `track_info_mod` (
  `track_info_mod_id` INT NOT NULL AUTO_INCREMENT,
  `track_info_id` INT NULL,
  `post_processor_id` INT NULL,
  `owner_id` INT NULL,
  `track_category_id` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `min_longitude` DOUBLE NULL,
  `max_longitude` DOUBLE NULL,
  `min_latitude` DOUBLE NULL,
  `max_latitude` DOUBLE NULL,
  `min_altitude` DOUBLE NULL,
  `max_altitude` DOUBLE NULL,
  `min_time_stamp` DATETIME NULL,
  `min_milliseconds` INT NULL,
  `max_time_stamp` DATETIME NULL,
  `max_milliseconds` INT NULL,
  `start_longitude` DOUBLE NULL,
  `start_latitude` DOUBLE NULL,
  `end_longitude` DOUBLE NULL,
  `end_latitude` DOUBLE NULL,
  `total_distance` DOUBLE NULL,
  PRIMARY KEY (`track_info_mod_id`),
  KEY `ix_track_info_mod_track` (`track_info_id`, `post_processor_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Track data of storage v4: positions as DOUBLE.
CREATE TABLE `track_data` (
  `track_data_id` BIGINT NOT NULL AUTO_INCREMENT,
  `track_info_id` INT NULL,
  `time_stamp` DATETIME NULL,
  `milliseconds` INT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `distance_next` DOUBLE NULL,
  `valid` TINYINT NULL,
  PRIMARY KEY (`track_data_id`),
  KEY `ix_track_data_track` (`track_info_id`, `time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `track_data_mod` (
  `track_data_mod_id` BIGINT NOT NULL AUTO_INCREMENT,
  `track_info_id` INT NULL,
  `post_processor_id` INT NULL,
  `track_data_id` BIGINT NULL,
  `time_stamp` DATETIME NULL,
  `milliseconds` INT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `valid` TINYINT NULL,
  `deleted` TINYINT NULL,
  PRIMARY KEY (`track_data_mod_id`),
  KEY `ix_track_data_mod_track` (`track_info_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Track data of storage v5: coordinates as INT (DAOBase.CoordinateToInt), *_mod columns written by
-- the post-processors.
CREATE TABLE `track_data_v5` (
  `track_data_id` BIGINT NOT NULL AUTO_INCREMENT,
  `track_info_id` INT NULL,
  `time_stamp` DATETIME NULL,
  `milliseconds` INT NULL,
  `longitude` INT NULL,
  `latitude` INT NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `valid` TINYINT NULL,
  `longitude_mod` INT NULL,
  `latitude_mod` INT NULL,
  `ground_speed_mod` DOUBLE NULL,
  `heading_mod` DOUBLE NULL,
  `valid_mod` TINYINT NULL,
  `deleted_mod` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`track_data_id`),
  KEY `ix_track_data_v5_track` (`track_info_id`, `time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Track data of storage v6: keyed by (track_info_id, sequence_num).
CREATE TABLE `track_data_v6` (
  `track_info_id` INT NOT NULL,
  `sequence_num` INT NOT NULL,
  `time_stamp` DATETIME NULL,
  `milliseconds` INT NULL,
  `longitude` INT NULL,
  `latitude` INT NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `valid` TINYINT NULL,
  `longitude_mod` INT NULL,
  `latitude_mod` INT NULL,
  `ground_speed_mod` DOUBLE NULL,
  `heading_mod` DOUBLE NULL,
  `valid_mod` TINYINT NULL,
  `deleted_mod` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`track_info_id`, `sequence_num`),
  KEY `ix_track_data_v6_time` (`track_info_id`, `time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The post-processing reader's track normalization (TrackNormalizationSettings: the device definition's
-- track filter, else the user's settings down to the site's) marks a point faster than MaxGpsSpeed (m/s)
-- as a speed spike, invalid; no part sets it, and unset it is 0: every moving point. The site's value.
INSERT INTO `settings` (`bo_type`, `namespace`, `value_name`, `value_type`, `value_data`, `visible`)
VALUES ('Privitix.Directory.SiteSettings', 'welmerelserver', 'MaxGpsSpeed', 'System.Double', '100', 1);
INSERT INTO `site_settings` (`setting_id`) SELECT `setting_id` FROM `settings` WHERE `namespace` = 'welmerelserver' AND `value_name` = 'MaxGpsSpeed';

CREATE TABLE `track_recorder` (
  `track_recorder_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `owner_id` INT NULL,
  `main_recorder_id` INT NULL,
  `track_info_id` INT NULL,
  `track_category_id` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `recording` TINYINT NULL,
  `motion` TINYINT NULL,
  `time_filter` DOUBLE NULL,
  `sms_time_filter` DOUBLE NULL,
  `distance_filter` DOUBLE NULL,
  `direction_filter` DOUBLE NULL,
  `direction_threshold` DOUBLE NULL,
  `speed_filter` DOUBLE NULL,
  `restart_time` DOUBLE NULL,
  `restart_distance` DOUBLE NULL,
  `restart_interval` DOUBLE NULL,
  `restart_interval_offset` DOUBLE NULL,
  `last_valid_time_stamp` DATETIME NULL,
  `last_valid_longitude` DOUBLE NULL,
  `last_valid_latitude` DOUBLE NULL,
  `last_valid_ground_speed` DOUBLE NULL,
  `last_valid_heading` DOUBLE NULL,
  `last_uncertain_time_stamp` DATETIME NULL,
  `last_uncertain_longitude` DOUBLE NULL,
  `last_uncertain_latitude` DOUBLE NULL,
  `last_uncertain_ground_speed` DOUBLE NULL,
  `last_uncertain_heading` DOUBLE NULL,
  `last_uncertain_valid` TINYINT NULL,
  PRIMARY KEY (`track_recorder_id`),
  KEY `ix_track_recorder_owner` (`owner_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `track_filter_setting` (
  `track_filter_setting_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `value` TEXT NULL,
  PRIMARY KEY (`track_filter_setting_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `fat_point` (
  `fat_point_id` BIGINT NOT NULL AUTO_INCREMENT,
  `track_info_id` INT NULL,
  `start_track_data_id` BIGINT NULL,
  `end_track_data_id` BIGINT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `start_time` DATETIME NULL,
  `start_time_ms` INT NULL,
  `end_time` DATETIME NULL,
  `end_time_ms` INT NULL,
  `error_radius` DOUBLE NULL,
  `build_dots` INT NULL,
  PRIMARY KEY (`fat_point_id`),
  KEY `ix_fat_point_track` (`track_info_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `post_processor` (
  `post_processor_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`post_processor_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `track_post_processor_log` (
  `track_post_processor_log_id` BIGINT NOT NULL AUTO_INCREMENT,
  `post_processor_id` INT NULL,
  `track_info_id` INT NULL,
  `dirty_count` INT NULL,
  `time_stamp_started` DATETIME NULL,
  `time_stamp_started_ms` INT NULL,
  `time_stamp_done` DATETIME NULL,
  `time_stamp_done_ms` INT NULL,
  `track_info_max_time` DATETIME NULL,
  `track_info_max_time_ms` INT NULL,
  PRIMARY KEY (`track_post_processor_log_id`),
  KEY `ix_tppl_track` (`track_info_id`, `post_processor_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `virtual_track_status` (
  `virtual_track_status_id` INT NOT NULL AUTO_INCREMENT,
  `parent_track_info_id` INT NULL,
  `parent_user_id` INT NULL,
  `child_user_id` INT NULL,
  `track_category_id` VARCHAR(255) NULL,
  `gate_event_expression_evaluator_id` INT NULL,
  `clean_count` INT NULL,
  `virtual_track_kind` INT NULL,
  PRIMARY KEY (`virtual_track_status_id`),
  KEY `ix_vts_parent` (`parent_track_info_id`),
  KEY `ix_vts_child` (`child_user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Gate messages: the values of the device message fields, per storage version --------------------

CREATE TABLE `gate_message` (
  `msg_id` BIGINT NOT NULL AUTO_INCREMENT,
  `track_data_id` BIGINT NULL,
  `user_id` INT NULL,
  `device_id` INT NULL,
  `server_time_stamp` DATETIME NULL,
  `server_time_stamp_ms` INT NULL,
  PRIMARY KEY (`msg_id`),
  KEY `ix_gate_message_track_data` (`track_data_id`),
  KEY `ix_gate_message_user` (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_message_record` (
  `msg_rec_id` BIGINT NOT NULL AUTO_INCREMENT,
  `msg_id` BIGINT NULL,
  `msg_field_id` INT NULL,
  `save_changes_only` TINYINT NULL,
  `data_bool` TINYINT NULL,
  `data_int` INT NULL,
  `data_double` DOUBLE NULL,
  `data_text` TEXT NULL,
  `data_longtext` MEDIUMTEXT NULL,
  `data_datetime` DATETIME NULL,
  PRIMARY KEY (`msg_rec_id`),
  KEY `ix_gate_message_record_msg` (`msg_id`),
  KEY `ix_gate_message_record_field` (`msg_field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_message_record_v5` (
  `track_data_id` BIGINT NOT NULL,
  `msg_field_id` INT NOT NULL,
  `save_changes_only` TINYINT NULL,
  `data_bool` TINYINT NULL,
  `data_double` DOUBLE NULL,
  `data_text` TEXT NULL,
  PRIMARY KEY (`track_data_id`, `msg_field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_message_record_v6` (
  `track_info_id` INT NOT NULL,
  `sequence_num` INT NOT NULL,
  `msg_field_id` INT NOT NULL,
  `save_changes_only` TINYINT NULL,
  `data_bool` TINYINT NULL,
  `data_double` DOUBLE NULL,
  `data_text` TEXT NULL,
  PRIMARY KEY (`track_info_id`, `sequence_num`, `msg_field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Latest value of each message field per user (before storage v6; read by the upgrade in OnlineUpgrades).
CREATE TABLE `gate_record_latest` (
  `rec_last_id` INT NOT NULL AUTO_INCREMENT,
  `user_id` INT NULL,
  `device_id` INT NULL,
  `msg_field_id` INT NULL,
  `msg_rec_id` BIGINT NULL,
  `track_data_v5_id` BIGINT NULL,
  `v6_track_info_id` INT NULL,
  `v6_sequence_num` INT NULL,
  PRIMARY KEY (`rec_last_id`),
  KEY `ix_gate_record_latest_user` (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_record_latest_v2` (
  `user_id` INT NOT NULL,
  `msg_field_id` INT NOT NULL,
  `time_stamp` DATETIME NULL,
  `time_stamp_last_sent` DATETIME NULL,
  `save_changes_only` TINYINT NULL,
  `data_bool` TINYINT NULL,
  `data_double` DOUBLE NULL,
  `data_text` TEXT NULL,
  PRIMARY KEY (`user_id`, `msg_field_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `message_template` (
  `message_template_id` INT NOT NULL AUTO_INCREMENT,
  `notifier_id` INT NULL,
  `template_text` MEDIUMTEXT NULL,
  PRIMARY KEY (`message_template_id`),
  KEY `ix_message_template_notifier` (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Event rules: evaluators (rules), expressions, conditions, gate events and UI events -------------

CREATE TABLE `gate_event_expression_evaluator` (
  `gate_event_expression_evaluator_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `support_ui` TINYINT NULL,
  `disabled` TINYINT NULL,
  `auto_close` TINYINT NULL,
  `finish_on_precond` TINYINT NULL,
  `finish_on_precond_time` DATETIME NULL,
  `user_match_method` VARCHAR(255) NULL,
  `expression_bool_operator` VARCHAR(255) NULL,
  `end_expression_bool_operator` VARCHAR(255) NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`gate_event_expression_evaluator_id`),
  KEY `ix_geee_application` (`application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- EventExpressionEvaluatorWriterDAOSQL finds link rows by (evaluator id, other id).
CREATE TABLE `gate_event_expression_evaluator_tags` (
  `gate_event_expression_evaluator_id` INT NOT NULL,
  `tag_id` INT NOT NULL,
  PRIMARY KEY (`gate_event_expression_evaluator_id`, `tag_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_expression_evaluator_notifier` (
  `gate_event_expression_evaluator_id` INT NOT NULL,
  `notifier_id` INT NOT NULL,
  PRIMARY KEY (`gate_event_expression_evaluator_id`, `notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_expression_evaluator_evaluator_condition` (
  `gate_event_expression_evaluator_id` INT NOT NULL,
  `evaluator_condition_id` INT NOT NULL,
  PRIMARY KEY (`gate_event_expression_evaluator_id`, `evaluator_condition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- One table for all expression kinds (analog, digital, derivate, string compare, geofence, ...).
CREATE TABLE `gate_event_expression` (
  `gate_event_expression_id` INT NOT NULL AUTO_INCREMENT,
  `type_id` INT NULL,
  `gate_event_expression_evaluator_id` INT NULL,
  `is_end_expression` TINYINT NULL,
  `is_one_shot` TINYINT NULL,
  `bool_operator_previous_expression` VARCHAR(255) NULL,
  `msg_field_id` INT NULL,
  `relational_operator` VARCHAR(255) NULL,
  `math_operator` VARCHAR(255) NULL,
  `value_double` DOUBLE NULL,
  `value_boolean` TINYINT NULL,
  `value_string` TEXT NULL,
  `min_delta_y_filter` DOUBLE NULL,
  `denominator` INT NULL,
  PRIMARY KEY (`gate_event_expression_id`),
  KEY `ix_gee_evaluator` (`gate_event_expression_evaluator_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_event_expression` (
  `gate_event_expression_id` INT NOT NULL,
  `script` MEDIUMTEXT NULL,
  PRIMARY KEY (`gate_event_expression_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geofence_event_expression` (
  `gate_event_expression_id` INT NOT NULL,
  `tag_id` INT NULL,
  `geofence_action` INT NULL,
  PRIMARY KEY (`gate_event_expression_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `driver_id_expression` (
  `gate_event_expression_id` INT NOT NULL,
  `stay_logged_in` TINYINT NULL,
  `accept_zero` TINYINT NULL,
  PRIMARY KEY (`gate_event_expression_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_expression_state` (
  `gate_event_expression_state_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `user_id` INT NULL,
  `gate_event_expression_id` INT NULL,
  `custom_state` MEDIUMTEXT NULL,
  PRIMARY KEY (`gate_event_expression_state_id`),
  KEY `ix_gees_user` (`user_id`, `gate_event_expression_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `evaluator_condition` (
  `evaluator_condition_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `name` VARCHAR(255) NULL,
  PRIMARY KEY (`evaluator_condition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `evaluator_condition_dayofweek_period` (
  `evaluator_condition_dayofweek_period_id` INT NOT NULL AUTO_INCREMENT,
  `evaluator_condition_id` INT NULL,
  `day_of_week` INT NULL,
  `start_time_of_day` BIGINT NULL,
  `stop_time_of_day` BIGINT NULL,
  `evaluation_method` INT NULL,
  PRIMARY KEY (`evaluator_condition_dayofweek_period_id`),
  KEY `ix_ecdp_condition` (`evaluator_condition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `evaluator_condition_event_duration` (
  `evaluator_condition_event_duration_id` INT NOT NULL AUTO_INCREMENT,
  `evaluator_condition_id` INT NULL,
  `relational_operator` VARCHAR(255) NULL,
  `event_duration` BIGINT NULL,
  `auto_trigger` TINYINT NULL,
  PRIMARY KEY (`evaluator_condition_event_duration_id`),
  KEY `ix_eced_condition` (`evaluator_condition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event` (
  `gate_event_id` BIGINT NOT NULL AUTO_INCREMENT,
  `gate_event_expression_evaluator_id` INT NULL,
  `application_id` INT NULL,
  `user_id` INT NULL,
  `msg_id` BIGINT NULL,
  `stage` INT NULL,
  `scheduled` TINYINT NULL,
  `min_longitude` DOUBLE NULL,
  `max_longitude` DOUBLE NULL,
  `min_latitude` DOUBLE NULL,
  `max_latitude` DOUBLE NULL,
  `min_altitude` DOUBLE NULL,
  `max_altitude` DOUBLE NULL,
  `min_time_stamp` DATETIME NULL,
  `min_milliseconds` INT NULL,
  `max_time_stamp` DATETIME NULL,
  `max_milliseconds` INT NULL,
  `function_state` MEDIUMTEXT NULL,
  `namespace` VARCHAR(255) NULL,
  `notifier_group` VARCHAR(255) NULL,
  `ui_event_id` BIGINT NULL,
  PRIMARY KEY (`gate_event_id`),
  KEY `ix_gate_event_user` (`user_id`, `gate_event_expression_evaluator_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_argument` (
  `gate_event_argument_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `gate_event_id` BIGINT NULL,
  `argument_description` TEXT NULL,
  `localization_key` VARCHAR(255) NULL,
  `value_type` VARCHAR(255) NULL,
  `value_data` TEXT NULL,
  PRIMARY KEY (`gate_event_argument_id`),
  KEY `ix_gate_event_argument_event` (`gate_event_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geofence_event_argument` (
  `gate_event_argument_id` INT NOT NULL,
  `geofence_id` INT NULL,
  `geofence_action` INT NULL,
  PRIMARY KEY (`gate_event_argument_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_state` (
  `gate_event_state_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`gate_event_state_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_channel` (
  `gate_event_channel_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`gate_event_channel_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `gate_event_channel_groups` (
  `gate_event_channel_id` INT NOT NULL,
  `group_id` INT NOT NULL,
  PRIMARY KEY (`gate_event_channel_id`, `group_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `application_def_gate_event_channels` (
  `application_def_name` VARCHAR(255) NOT NULL,
  `gate_event_channel_id` INT NOT NULL,
  PRIMARY KEY (`application_def_name`, `gate_event_channel_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `event_presenter` (
  `event_presenter_id` INT NOT NULL AUTO_INCREMENT,
  `gate_event_expression_evaluator_id` INT NULL,
  `presenter_name` VARCHAR(255) NULL,
  `presenter_value` TEXT NULL,
  PRIMARY KEY (`event_presenter_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- UI events shown to users (event list), with their argument values and per-day index. Events and
-- gate events carry a bounding box (DAOBase.Get/SetBoundingBox: min/max longitude, latitude, altitude,
-- time).
CREATE TABLE `event` (
  `event_id` BIGINT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `expression_evaluator_id` INT NULL,
  `user_id` INT NULL,
  `min_longitude` DOUBLE NULL,
  `max_longitude` DOUBLE NULL,
  `min_latitude` DOUBLE NULL,
  `max_latitude` DOUBLE NULL,
  `min_altitude` DOUBLE NULL,
  `max_altitude` DOUBLE NULL,
  `min_time_stamp` DATETIME NULL,
  `min_milliseconds` INT NULL,
  `max_time_stamp` DATETIME NULL,
  `max_milliseconds` INT NULL,
  `start_longitude` DOUBLE NULL,
  `start_latitude` DOUBLE NULL,
  `end_longitude` DOUBLE NULL,
  `end_latitude` DOUBLE NULL,
  `ongoing` TINYINT NULL,
  `closed` TINYINT NULL DEFAULT 0,
  `closed_by_user_id` INT NULL,
  `closed_time_stamp` DATETIME NULL,
  `server_time_stamp` DATETIME NULL,
  `server_time_stamp_ms` INT NULL,
  PRIMARY KEY (`event_id`),
  KEY `ix_event_application` (`application_id`, `server_time_stamp`),
  KEY `ix_event_user` (`user_id`, `expression_evaluator_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `event_argument_value` (
  `event_argument_value_id` BIGINT NOT NULL AUTO_INCREMENT,
  `event_id` BIGINT NULL,
  `event_argument_notifier_id` INT NULL,
  `value` TEXT NULL,
  `si_value` TEXT NULL,
  PRIMARY KEY (`event_argument_value_id`),
  KEY `ix_event_argument_value_event` (`event_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `event_date_info` (
  `event_date_info_id` INT NOT NULL AUTO_INCREMENT,
  `date` DATETIME NULL,
  `expression_evaluator_id` INT NULL,
  `user_id` INT NULL,
  PRIMARY KEY (`event_date_info_id`),
  KEY `ix_event_date_info` (`date`, `expression_evaluator_id`, `user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `event_info_map` (
  `event_info_id` INT NOT NULL,
  `event_id` BIGINT NOT NULL,
  `info_kind` INT NOT NULL,
  PRIMARY KEY (`event_info_id`, `event_id`, `info_kind`),
  KEY `ix_event_info_map_event` (`event_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Notifiers (one base row each, plus a row in the table of its kind) ------------------------------

CREATE TABLE `notifier` (
  `notifier_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `application_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `namespace` VARCHAR(255) NULL,
  `notification_mode` INT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- CommandNotifierDAOSQL finds rows by (notifier_id, tag_id).
CREATE TABLE `notifier_tags` (
  `notifier_id` INT NOT NULL,
  `tag_id` INT NOT NULL,
  PRIMARY KEY (`notifier_id`, `tag_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `email_notifier` (
  `notifier_id` INT NOT NULL,
  `subject` TEXT NULL,
  `is_html` TINYINT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `email_self_notifier` (
  `notifier_id` INT NOT NULL,
  `email_driver` TINYINT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `sms_self_notifier` (
  `notifier_id` INT NOT NULL,
  `sms_driver` TINYINT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `cmd_notifier` (
  `notifier_id` INT NOT NULL,
  `command_name` VARCHAR(255) NULL,
  `device_id` INT NULL,
  `transport` VARCHAR(255) NULL,
  `recipiant_type` VARCHAR(255) NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `channel_notifier` (
  `notifier_id` INT NOT NULL,
  `gate_event_channel_id` INT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `flag_notifier` (
  `notifier_id` INT NOT NULL,
  `flag_notifier_operation_id` INT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `flag_notifier_event` (
  `gate_event_id` BIGINT NOT NULL,
  `flag_notifier_operation_id` INT NOT NULL,
  PRIMARY KEY (`gate_event_id`, `flag_notifier_operation_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `event_argument_notifier` (
  `notifier_id` INT NOT NULL,
  `name` VARCHAR(255) NULL,
  `start_template` TEXT NULL,
  `end_template` TEXT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `user_attribute_notifier` (
  `notifier_id` INT NOT NULL,
  `application_id` INT NULL,
  `header` VARCHAR(255) NULL,
  `type` VARCHAR(255) NULL,
  `attribute_key` VARCHAR(255) NULL,
  `attribute_value_start` TEXT NULL,
  `attribute_value_end` TEXT NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_notifier` (
  `script_notifier_id` INT NOT NULL AUTO_INCREMENT,
  `notifier_id` INT NULL,
  `script` MEDIUMTEXT NULL,
  `script_execution_mode` INT NULL,
  `server_time_stamp` DATETIME NULL,
  PRIMARY KEY (`script_notifier_id`),
  KEY `ix_script_notifier_notifier` (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_notifier_includes` (
  `script_notifier_includes_id` INT NOT NULL AUTO_INCREMENT,
  `script_notifier_id` INT NULL,
  `include_file` VARCHAR(1024) NULL,
  PRIMARY KEY (`script_notifier_includes_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Driver identification ---------------------------------------------------------------------

CREATE TABLE `driver_id_status` (
  `driver_id_status_id` INT NOT NULL AUTO_INCREMENT,
  `parent_user_id` INT NULL,
  `child_user_id` INT NULL,
  `time_stamp_start` DATETIME NULL,
  PRIMARY KEY (`driver_id_status_id`),
  KEY `ix_driver_id_status_parent` (`parent_user_id`),
  KEY `ix_driver_id_status_child` (`child_user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Geofences ---------------------------------------------------------------------------------

CREATE TABLE `geofence` (
  `geofence_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `geofence_name` VARCHAR(255) NULL,
  `geofence_description` TEXT NULL,
  `min_longitude` DOUBLE NULL,
  `max_longitude` DOUBLE NULL,
  `min_latitude` DOUBLE NULL,
  `max_latitude` DOUBLE NULL,
  `min_altitude` DOUBLE NULL,
  `max_altitude` DOUBLE NULL,
  `created` DATETIME NULL,
  `server_time_stamp` DATETIME NULL,
  `server_time_stamp_ms` INT NULL,
  PRIMARY KEY (`geofence_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geofence_polygon` (
  `geofence_id` INT NOT NULL,
  `vertices` MEDIUMTEXT NULL,
  PRIMARY KEY (`geofence_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geofence_circular` (
  `geofence_id` INT NOT NULL,
  `center_longitude` DOUBLE NULL,
  `center_latitude` DOUBLE NULL,
  `radius` DOUBLE NULL,
  PRIMARY KEY (`geofence_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `geofence_route` (
  `geofence_id` INT NOT NULL,
  `vertices` MEDIUMTEXT NULL,
  `radius` DOUBLE NULL,
  PRIMARY KEY (`geofence_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- GeofenceDAOSQL finds rows by (tag_id, geofence_id).
CREATE TABLE `tag_geofences` (
  `tag_id` INT NOT NULL,
  `geofence_id` INT NOT NULL,
  `server_time_stamp` DATETIME NULL,
  `server_time_stamp_ms` INT NULL,
  PRIMARY KEY (`tag_id`, `geofence_id`),
  KEY `ix_tag_geofences_geofence` (`geofence_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Accumulators (engine hours, counters) ----------------------------------------------------------

CREATE TABLE `accumulator_type` (
  `accumulator_type_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `application_id` INT NULL,
  `msg_field_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `settings` MEDIUMTEXT NULL,
  PRIMARY KEY (`accumulator_type_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `accumulator` (
  `accumulator_id` INT NOT NULL AUTO_INCREMENT,
  `accumulator_type_id` INT NULL,
  `current_accumulator_info_id` INT NULL,
  `user_id` INT NULL,
  `settings` MEDIUMTEXT NULL,
  `state` MEDIUMTEXT NULL,
  `custom_state` MEDIUMTEXT NULL,
  `latest_value` DOUBLE NULL,
  `current_accumulated_delta` DOUBLE NULL,
  `latest_recorded_value` DOUBLE NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  `time_stamp` DATETIME NULL,
  PRIMARY KEY (`accumulator_id`),
  KEY `ix_accumulator_user` (`user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `accumulator_info` (
  `accumulator_info_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `accumulator_id` INT NULL,
  `user_id` INT NULL,
  `min_time_stamp` DATETIME NULL,
  `max_time_stamp` DATETIME NULL,
  `dirty` TINYINT NULL,
  PRIMARY KEY (`accumulator_info_id`),
  KEY `ix_accumulator_info_acc` (`accumulator_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `accumulator_data` (
  `accumulator_data_id` BIGINT NOT NULL AUTO_INCREMENT,
  `accumulator_id` INT NULL,
  `accumulator_info_id` INT NULL,
  `data` DOUBLE NULL,
  `time_stamp` DATETIME NULL,
  PRIMARY KEY (`accumulator_data_id`),
  KEY `ix_accumulator_data_info` (`accumulator_info_id`, `time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `accumulator_correction` (
  `accumulator_correction_id` BIGINT NOT NULL AUTO_INCREMENT,
  `accumulator_id` INT NULL,
  `accumulator_data_id` BIGINT NULL,
  `delta` DOUBLE NULL,
  `delta_type` INT NULL,
  `time_stamp` DATETIME NULL,
  PRIMARY KEY (`accumulator_correction_id`),
  KEY `ix_accumulator_correction_acc` (`accumulator_id`, `time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ActiveTimeAccumulator.Install inserts its unit here.
CREATE TABLE `unit` (
  `unit_id` INT NOT NULL AUTO_INCREMENT,
  `unit_name` VARCHAR(255) NULL,
  `symbol` VARCHAR(64) NULL,
  `measure` VARCHAR(255) NULL,
  PRIMARY KEY (`unit_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Links (link service: drivers/items linked to users) and rule chains -----------------------------

CREATE TABLE `link_namespace` (
  `link_ns_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `auto_logout` TINYINT NULL,
  `msg_field_id` INT NULL,
  PRIMARY KEY (`link_ns_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `link_record` (
  `link_record_id` INT NOT NULL AUTO_INCREMENT,
  `link_ns_id` INT NULL,
  `user_id` INT NULL,
  `link_id` INT NULL,
  `link_type_id` INT NULL,
  `timestamp` DATETIME NULL,
  `date` DATETIME NULL,
  `ends` DATETIME NULL,
  `is_detach` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`link_record_id`),
  KEY `ix_link_record_ns` (`link_ns_id`, `date`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `link_script` (
  `link_script_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `script` MEDIUMTEXT NULL,
  `disabled` TINYINT NULL,
  PRIMARY KEY (`link_script_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- LinkScriptWriterDAOSQL finds rows by (link_script_id, tag_id).
CREATE TABLE `link_script_tags` (
  `link_script_id` INT NOT NULL,
  `tag_id` INT NOT NULL,
  PRIMARY KEY (`link_script_id`, `tag_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Message rules (RuleDAOSQL): recorder rules run on every device message, application rules per
-- application; both are plug-in instances ordered by exe_order within a rule chain.
CREATE TABLE `recorder_rule` (
  `rule_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `rule_chain_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `enabled` TINYINT NULL,
  `exe_order` INT NULL,
  PRIMARY KEY (`rule_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `application_rule` (
  `rule_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `rule_chain_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `enabled` TINYINT NULL,
  `exe_order` INT NULL,
  PRIMARY KEY (`rule_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `rule_chain` (
  `rule_chain_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  PRIMARY KEY (`rule_chain_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Scripting: click scripts, script apps and editor state ---------------------------------------------

CREATE TABLE `script_app` (
  `script_app_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `state` MEDIUMTEXT NULL,
  `run_as_user_id` INT NULL,
  PRIMARY KEY (`script_app_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_app_obj` (
  `script_app_id` INT NOT NULL,
  `obj_bo_type` VARCHAR(255) NOT NULL,
  `obj_id` INT NOT NULL,
  PRIMARY KEY (`script_app_id`, `obj_bo_type`, `obj_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `click_script` (
  `click_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `script_app_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `script` MEDIUMTEXT NULL,
  `disabled` TINYINT NULL,
  PRIMARY KEY (`click_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `script_editor_context` (
  `script_editor_context_id` INT NOT NULL AUTO_INCREMENT,
  `script_type` INT NULL,
  `id_within_type` INT NULL,
  `user_id` INT NULL,
  `editor_context` MEDIUMTEXT NULL,
  PRIMARY KEY (`script_editor_context_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Reporting ---------------------------------------------------------------------------------

CREATE TABLE `report_viewer` (
  `report_viewer_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `report_viewer_type` VARCHAR(255) NULL,
  PRIMARY KEY (`report_viewer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `application_def_report_viewer` (
  `application_def_name` VARCHAR(255) NOT NULL,
  `report_viewer_id` INT NOT NULL,
  PRIMARY KEY (`application_def_name`, `report_viewer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `report` (
  `report_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `application_id` INT NULL,
  `report_viewer_id` INT NULL,
  `report_name` VARCHAR(255) NULL,
  `report_description` TEXT NULL,
  PRIMARY KEY (`report_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `report_parameter` (
  `report_parameter_id` INT NOT NULL AUTO_INCREMENT,
  `report_id` INT NULL,
  `parameter_name` VARCHAR(255) NULL,
  `parameter_assembly_name` VARCHAR(255) NULL,
  `parameter_type_name` VARCHAR(255) NULL,
  `parameter_data` MEDIUMTEXT NULL,
  PRIMARY KEY (`report_parameter_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
