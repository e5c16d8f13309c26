-- Schema of the reporting engine (WelmeRel.Reporting.v3), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/*.cs, QueryReadersAndSqlParser.cs, GateMessageReportDataProvider.cs, Provider/ReportDataStoreSchema.cs). Same conventions as
-- Privitix.MySQL.sql: the id of a DAO base table is its first column, GetBool columns are TINYINT, BOItem tables
-- have bo_type. The speed query tables (reportv3_speed_store_*) are created at run time by SpeedQueryDataStoreDAO.

-- Queries: system queries (scope NULL), queries of a report definition (scope) and provider queries.
CREATE TABLE `reportv3_query` (
  `report_query_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `scope` VARCHAR(255) NULL,
  `query` MEDIUMTEXT NULL,
  `query_alt1` MEDIUMTEXT NULL,
  `is_internal` TINYINT NULL DEFAULT 0,
  `query_version` INT NULL DEFAULT 0,
  `bo_item_id_field_name` VARCHAR(255) NULL,
  `bo_item_id_table_name` VARCHAR(255) NULL,
  `bo_item_id_column_name` VARCHAR(255) NULL,
  PRIMARY KEY (`report_query_id`),
  KEY `ix_reportv3_query_name` (`name`, `scope`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Parameters of a query; the class is type_id (loadable_type), the other columns are its load arguments.
CREATE TABLE `reportv3_query_parameter` (
  `report_query_parameter_id` INT NOT NULL AUTO_INCREMENT,
  `report_query_id` INT NULL,
  `type_id` INT NULL,
  `param_name` VARCHAR(255) NULL,
  `multi` TINYINT NULL DEFAULT 0,
  `value_field` VARCHAR(255) NULL,
  `label_field` VARCHAR(255) NULL,
  `user_def_value` VARCHAR(255) NULL,
  `data_type` VARCHAR(255) NULL,
  `default_value` TEXT NULL,
  `custom_value` TEXT NULL,
  PRIMARY KEY (`report_query_parameter_id`),
  KEY `ix_reportv3_query_parameter_query` (`report_query_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Indexes of the tables of speed queries.
CREATE TABLE `reportv3_query_index` (
  `report_query_index_id` INT NOT NULL AUTO_INCREMENT,
  `report_query_id` INT NULL,
  `index_name` VARCHAR(255) NULL,
  PRIMARY KEY (`report_query_index_id`),
  KEY `ix_reportv3_query_index_query` (`report_query_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reportv3_query_index_column` (
  `report_query_index_column_id` INT NOT NULL AUTO_INCREMENT,
  `report_query_index_id` INT NULL,
  `column_name` VARCHAR(255) NULL,
  `column_order` INT NULL,
  `column_direction` INT NULL,
  PRIMARY KEY (`report_query_index_column_id`),
  KEY `ix_reportv3_query_index_column_index` (`report_query_index_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Per day and user: whether the rows of a daily speed query are out of date.
CREATE TABLE `reportv3_query_state` (
  `application_id` INT NOT NULL,
  `checkpoint_date` DATETIME NOT NULL,
  `user_id` INT NOT NULL,
  `report_query_id` INT NOT NULL,
  `dirty` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`application_id`, `checkpoint_date`, `user_id`, `report_query_id`),
  KEY `ix_reportv3_query_state_query` (`report_query_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Report definitions: a query and its layout (TableDefinition XML).
CREATE TABLE `reportv3_report_definition` (
  `report_definition_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `scope` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `query_id` INT NULL,
  `table_definition` MEDIUMTEXT NULL,
  `state` VARCHAR(50) NULL,
  `deleted` TINYINT NULL DEFAULT 0,
  `app_template` VARCHAR(64) NULL,
  PRIMARY KEY (`report_definition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Layout revisions saved while a definition is edited.
CREATE TABLE `reportv3_temp_report_layout` (
  `temp_report_layout_id` INT NOT NULL AUTO_INCREMENT,
  `report_definition_id` INT NULL,
  `table_definition` MEDIUMTEXT NULL,
  PRIMARY KEY (`temp_report_layout_id`),
  KEY `ix_reportv3_temp_report_layout_definition` (`report_definition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Reports of an application: a definition with parameter values, renderer and recipients.
CREATE TABLE `reportv3_report` (
  `report_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `report_definition_id` INT NULL,
  `application_id` INT NULL,
  `renderer_id` INT NULL,
  `show_parameters` TINYINT NULL DEFAULT 0,
  `file_name` VARCHAR(255) NULL,
  `delivery_transport` INT NULL,
  `ignore_send_blank` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`report_id`),
  KEY `ix_reportv3_report_application` (`application_id`),
  KEY `ix_reportv3_report_definition` (`report_definition_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Parameter values of a report (XmlSerializer data of a WelmeRel.Online.Reporting.ReportParameter).
CREATE TABLE `reportv3_report_parameter` (
  `report_parameter_id` INT NOT NULL AUTO_INCREMENT,
  `report_id` INT NULL,
  `name` VARCHAR(255) NULL,
  `data` MEDIUMTEXT NULL,
  `type` VARCHAR(255) NULL,
  `assembly_name` VARCHAR(255) NULL,
  `visible` TINYINT NULL DEFAULT 1,
  PRIMARY KEY (`report_parameter_id`),
  KEY `ix_reportv3_report_parameter_report` (`report_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Recipients (user tags) of a report.
CREATE TABLE `reportv3_report_recipient` (
  `report_recipient_id` INT NOT NULL AUTO_INCREMENT,
  `report_id` INT NULL,
  `tag_id` INT NULL,
  PRIMARY KEY (`report_recipient_id`),
  KEY `ix_reportv3_report_recipient_report` (`report_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Output formats: one row per installed renderer type.
CREATE TABLE `reportv3_renderer` (
  `report_renderer_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `type_id` INT NULL,
  `name` VARCHAR(255) NULL,
  PRIMARY KEY (`report_renderer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Report data providers with their columns and resolutions (classes by type_id of loadable_type).
CREATE TABLE `reportv3_data_provider` (
  `report_data_provider_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `description` TEXT NULL,
  `report_query_id` INT NULL,
  `readonly` TINYINT NULL DEFAULT 0,
  `deleted` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`report_data_provider_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reportv3_data_provider_column` (
  `col_id` INT NOT NULL AUTO_INCREMENT,
  `report_data_provider_id` INT NULL,
  `type_id` INT NULL,
  `col_order` INT NULL,
  `col_name` VARCHAR(255) NULL,
  `col_description` TEXT NULL,
  `col_custom_data` VARCHAR(255) NULL,
  `col_data_field` VARCHAR(255) NULL,
  `col_data_field_type` VARCHAR(255) NULL,
  `col_data_store_slot` VARCHAR(64) NULL,
  `col_data_store_table` VARCHAR(64) NULL,
  PRIMARY KEY (`col_id`),
  KEY `ix_reportv3_data_provider_column_provider` (`report_data_provider_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reportv3_data_provider_resolution` (
  `res_id` INT NOT NULL AUTO_INCREMENT,
  `report_data_provider_id` INT NULL,
  `type_id` INT NULL,
  `res_order` INT NULL,
  `res_cust_data` TEXT NULL,
  PRIMARY KEY (`res_id`),
  KEY `ix_reportv3_data_provider_resolution_provider` (`report_data_provider_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Checkpoints: the state of a provider at the end of a processed day for one key (e.g. a user).
CREATE TABLE `reportv3_data_provider_state` (
  `report_data_provider_state_id` INT NOT NULL AUTO_INCREMENT,
  `report_data_provider_id` INT NULL,
  `application_id` INT NULL,
  `key_hash` VARCHAR(255) NULL,
  `state` MEDIUMTEXT NULL,
  `state_checkpoint` DATETIME NULL,
  `process_time` DATETIME NULL,
  PRIMARY KEY (`report_data_provider_state_id`),
  KEY `ix_reportv3_data_provider_state_key` (`report_data_provider_id`, `application_id`, `key_hash`, `state_checkpoint`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Processing runs of the providers.
CREATE TABLE `reportv3_data_provider_log` (
  `report_data_provider_log_id` INT NOT NULL AUTO_INCREMENT,
  `application_id` INT NULL,
  `report_data_provider_id` INT NULL,
  `period_start` DATETIME NULL,
  `period_end` DATETIME NULL,
  `exec_start` DATETIME NULL,
  `exec_start_ms` INT NULL,
  `exec_end` DATETIME NULL,
  `exec_end_ms` INT NULL,
  `message` TEXT NULL,
  `dirty` TINYINT NULL DEFAULT 0,
  PRIMARY KEY (`report_data_provider_log_id`),
  KEY `ix_reportv3_data_provider_log_provider` (`report_data_provider_id`, `application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Processed report data: one row per segment between two breaks, its values in typed slots.
CREATE TABLE `reportv3_data_store` (
  `report_data_store_id` BIGINT NOT NULL AUTO_INCREMENT,
  `report_data_provider_id` INT NULL,
  `application_id` INT NULL,
  `data_time_stamp_start` DATETIME NULL,
  `data_time_stamp_end` DATETIME NULL,
  `true_break` TINYINT NULL DEFAULT 1,
  `start_lat` DOUBLE NULL,
  `start_lon` DOUBLE NULL,
  `start_alt` DOUBLE NULL,
  `stop_lat` DOUBLE NULL,
  `stop_lon` DOUBLE NULL,
  `stop_alt` DOUBLE NULL,
  `int_01` INT NULL,
  `int_02` INT NULL,
  `int_03` INT NULL,
  `int_04` INT NULL,
  `int_05` INT NULL,
  `lng_01` BIGINT NULL,
  `lng_02` BIGINT NULL,
  `lng_03` BIGINT NULL,
  `dbl_01` DOUBLE NULL,
  `dbl_02` DOUBLE NULL,
  `dbl_03` DOUBLE NULL,
  `dbl_04` DOUBLE NULL,
  `dbl_05` DOUBLE NULL,
  `dbl_06` DOUBLE NULL,
  `dbl_07` DOUBLE NULL,
  `dbl_08` DOUBLE NULL,
  `dbl_09` DOUBLE NULL,
  `dbl_10` DOUBLE NULL,
  `str_01` VARCHAR(255) NULL,
  `str_02` VARCHAR(255) NULL,
  `str_03` VARCHAR(255) NULL,
  `str_04` VARCHAR(255) NULL,
  `str_05` VARCHAR(255) NULL,
  `str_06` VARCHAR(255) NULL,
  `str_07` VARCHAR(255) NULL,
  `str_08` VARCHAR(255) NULL,
  `str_09` VARCHAR(255) NULL,
  `str_10` VARCHAR(255) NULL,
  `dt_01` DATETIME NULL,
  `dt_02` DATETIME NULL,
  `dt_03` DATETIME NULL,
  `bool_01` TINYINT NULL,
  `bool_02` TINYINT NULL,
  `bool_03` TINYINT NULL,
  PRIMARY KEY (`report_data_store_id`),
  KEY `ix_reportv3_data_store_period` (`report_data_provider_id`, `application_id`, `data_time_stamp_start`),
  KEY `ix_reportv3_data_store_key` (`report_data_provider_id`, `int_01`, `int_02`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- More slots of a report data row.
CREATE TABLE `reportv3_data_store_ext01` (
  `report_data_store_id` BIGINT NOT NULL,
  `int_06` INT NULL,
  `int_07` INT NULL,
  `int_08` INT NULL,
  `int_09` INT NULL,
  `int_10` INT NULL,
  `dbl_11` DOUBLE NULL,
  `dbl_12` DOUBLE NULL,
  `dbl_13` DOUBLE NULL,
  `dbl_14` DOUBLE NULL,
  `dbl_15` DOUBLE NULL,
  `dbl_16` DOUBLE NULL,
  `dbl_17` DOUBLE NULL,
  `dbl_18` DOUBLE NULL,
  `dbl_19` DOUBLE NULL,
  `dbl_20` DOUBLE NULL,
  `str_11` VARCHAR(255) NULL,
  `str_12` VARCHAR(255) NULL,
  `str_13` VARCHAR(255) NULL,
  `str_14` VARCHAR(255) NULL,
  `str_15` VARCHAR(255) NULL,
  `str_16` VARCHAR(255) NULL,
  `str_17` VARCHAR(255) NULL,
  `str_18` VARCHAR(255) NULL,
  `str_19` VARCHAR(255) NULL,
  `str_20` VARCHAR(255) NULL,
  `dt_04` DATETIME NULL,
  `dt_05` DATETIME NULL,
  `dt_06` DATETIME NULL,
  `bool_04` TINYINT NULL,
  `bool_05` TINYINT NULL,
  `bool_06` TINYINT NULL,
  `ts_01` DOUBLE NULL,
  `ts_02` DOUBLE NULL,
  `ts_03` DOUBLE NULL,
  PRIMARY KEY (`report_data_store_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Scheduled runs of reports and their deliveries to recipients.
CREATE TABLE `reportv3_scheduled_report_status` (
  `scheduled_report_status_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `report_id` INT NULL,
  `job_handle_id` INT NULL,
  `report_stage` INT NULL,
  `scheduled_at` DATETIME NULL,
  `scheduled_for` DATETIME NULL,
  `period_start` DATETIME NULL,
  `period_end` DATETIME NULL,
  `transport` INT NULL,
  `error_message` TEXT NULL,
  `last_updated` DATETIME NULL,
  PRIMARY KEY (`scheduled_report_status_id`),
  KEY `ix_reportv3_scheduled_report_status_report` (`report_id`),
  KEY `ix_reportv3_scheduled_report_status_job` (`job_handle_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reportv3_scheduled_report_recipient` (
  `scheduled_report_recipient_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `scheduled_report_status_id` INT NULL,
  `user_id` INT NULL,
  `file_path` VARCHAR(1024) NULL,
  `recipient_state` INT NULL,
  `error_message` TEXT NULL,
  `last_updated` DATETIME NULL,
  PRIMARY KEY (`scheduled_report_recipient_id`),
  KEY `ix_reportv3_scheduled_report_recipient_status` (`scheduled_report_status_id`, `user_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Report jobs (view and send requests) with progress, timings, errors and deliveries.
CREATE TABLE `reportv3_job_log` (
  `job_log_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `parent_job_log_id` INT NULL,
  `job_type` VARCHAR(50) NULL,
  `report_id` INT NULL,
  `user_id` INT NULL,
  `application_id` INT NULL,
  `renderer_id` INT NULL,
  `parameters` MEDIUMTEXT NULL,
  `send_report` VARCHAR(50) NULL,
  `delivery_transport` INT NULL,
  `recipient_device_id` INT NULL,
  `scheduled_report_status_id` INT NULL,
  `period_offset` INT NULL,
  `time_added` DATETIME NULL,
  `time_delivered` DATETIME NULL,
  `current_step` INT NULL DEFAULT 0,
  `steps` INT NULL DEFAULT 0,
  `provider_dirty_count` INT NULL DEFAULT 0,
  `processing_time` INT NULL DEFAULT 0,
  `rendering_time` INT NULL DEFAULT 0,
  `processing_started` DATETIME NULL,
  `render_started` DATETIME NULL,
  `latest_error` TEXT NULL,
  `error_time` DATETIME NULL,
  `command_id` BIGINT NULL,
  `result_path` VARCHAR(1024) NULL,
  PRIMARY KEY (`job_log_id`),
  KEY `ix_reportv3_job_log_user` (`user_id`),
  KEY `ix_reportv3_job_log_report` (`report_id`),
  KEY `ix_reportv3_job_log_added` (`time_added`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reportv3_job_delivery` (
  `job_delivery_id` INT NOT NULL AUTO_INCREMENT,
  `job_log_id` INT NULL,
  `user_id` INT NULL,
  `time_delivered` DATETIME NULL,
  `status` TEXT NULL,
  PRIMARY KEY (`job_delivery_id`),
  KEY `ix_reportv3_job_delivery_job` (`job_log_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Statistics of provider runs (XML of WelmeRel.Reporting.v3.Diagnostics.Statistics) and the jobs they belong to.
CREATE TABLE `reportv3_statistics` (
  `statistics_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `name` VARCHAR(255) NULL,
  `started` DATETIME NULL,
  `ended` DATETIME NULL,
  `data` MEDIUMTEXT NULL,
  PRIMARY KEY (`statistics_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `reportv3_job_statistics` (
  `job_statistics_id` INT NOT NULL AUTO_INCREMENT,
  `job_log_id` INT NULL,
  `statistics_id` INT NULL,
  PRIMARY KEY (`job_statistics_id`),
  KEY `ix_reportv3_job_statistics_job` (`job_log_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
