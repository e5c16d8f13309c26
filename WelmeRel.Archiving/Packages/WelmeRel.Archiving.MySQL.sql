-- Schema of the archiving framework (WelmeRel.Archiving), MySQL/MariaDB dialect, written from the code's SQL
-- (src/*/DAO/*.cs, and 064's ArchivingLocationReaderDAOSQL, which reads archiving_rule_export_state). Same
-- conventions as Privitix.MySQL.sql: the id of a table is its first column, GetBool columns are TINYINT, times
-- are UTC. The archive GUIDs of rules are kept in 020's archive_object.

-- An archiving rule: what it exports (kind: name of ArchivingRuleKind), data from start_date on, to the folder
-- target_path in the format target_format (name of ArchiveFormat), zipped when compressed is 1.
CREATE TABLE `archiving_rule` (
  `archiving_rule_id` INT NOT NULL AUTO_INCREMENT,
  `kind` VARCHAR(64) NULL,
  `start_date` DATETIME NULL,
  `target_path` VARCHAR(1024) NULL,
  `target_format` VARCHAR(32) NULL,
  `compressed` TINYINT NULL,
  PRIMARY KEY (`archiving_rule_id`),
  KEY `ix_archiving_rule_kind` (`kind`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The application tags (tag.tag_id) of an archiving rule: it exports data of the applications they cover.
CREATE TABLE `archiving_rule_application_tag` (
  `archiving_rule_id` INT NOT NULL,
  `tag_id` INT NOT NULL,
  PRIMARY KEY (`archiving_rule_id`, `tag_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Which items (item_id of item_type, the archive class name) a rule has exported: the revision exported, when
-- (timestamp), and whether that export failed.
CREATE TABLE `archiving_rule_export_state` (
  `archiving_rule_export_state_id` INT NOT NULL AUTO_INCREMENT,
  `archiving_rule_id` INT NULL,
  `item_id` INT NULL,
  `item_type` VARCHAR(255) NULL,
  `revision` INT NULL,
  `timestamp` DATETIME NULL,
  `failed` TINYINT NULL,
  PRIMARY KEY (`archiving_rule_export_state_id`),
  KEY `ix_archiving_rule_export_state_item` (`archiving_rule_id`, `item_type`, `item_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- An import rule; its application tags (tag.tag_id) name the applications it imports into.
CREATE TABLE `import_rule` (
  `import_rule_id` INT NOT NULL AUTO_INCREMENT,
  PRIMARY KEY (`import_rule_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `import_rule_application_tag` (
  `import_rule_id` INT NOT NULL,
  `tag_id` INT NOT NULL,
  PRIMARY KEY (`import_rule_id`, `tag_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Log of archiving runs: an export under archiving_rule_id or an import under import_rule_id (the other 0), the
-- queued command that started it, the end of the period it handles, state (name of ArchivingState), when it
-- started and finished, and its report.
CREATE TABLE `archiving_status` (
  `archiving_status_id` INT NOT NULL AUTO_INCREMENT,
  `archiving_rule_id` INT NULL,
  `import_rule_id` INT NULL,
  `cmd_queue_item_id` BIGINT NULL,
  `period_end` DATETIME NULL,
  `state` VARCHAR(32) NULL,
  `started` DATETIME NULL,
  `finished` DATETIME NULL,
  `report` TEXT NULL,
  PRIMARY KEY (`archiving_status_id`),
  KEY `ix_archiving_status_started` (`started`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Up to which file time (last_imported) the files of a storage folder have been imported, per source archive GUID.
CREATE TABLE `archiving_import_state` (
  `archiving_import_state_id` INT NOT NULL AUTO_INCREMENT,
  `guid` VARCHAR(64) NULL,
  `folder` VARCHAR(255) NULL,
  `last_imported` DATETIME NULL,
  PRIMARY KEY (`archiving_import_state_id`),
  KEY `ix_archiving_import_state` (`guid`, `folder`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
