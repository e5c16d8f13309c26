-- Schema of the terminal part (WelmeRel.Terminal), MySQL/MariaDB dialect, written from the code's SQL
-- (UserAction/DAO/*.cs). Same conventions as Privitix.MySQL.sql: the id of a DAO base table is its first column,
-- GetBool columns are TINYINT. UserActionWriterDAO overrides BOType, so the table has no bo_type. The scheduler
-- tables that Scheduling/DAO/SchedulerReaderDAO.cs reads are Privitix's.

-- Audit log: one row per change a signed-in user made (written by the UserAction handlers). A two-step
-- operation writes an unconfirmed row on its start and confirms the same row (found by guid) when it ends.
CREATE TABLE `user_action` (
  `user_action_id` INT NOT NULL AUTO_INCREMENT,
  `guid` VARCHAR(36) NULL,
  `user_id` INT NULL,
  `application_id` INT NULL,
  `object_id` INT NULL,
  `object_type` VARCHAR(255) NULL,
  `object_data` MEDIUMTEXT NULL,
  `category` VARCHAR(255) NULL,
  `message` TEXT NULL,
  `time_stamp` DATETIME NULL,
  `confirmed` TINYINT NULL,
  PRIMARY KEY (`user_action_id`),
  KEY `ix_user_action_guid` (`guid`),
  KEY `ix_user_action_application_time` (`application_id`, `time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
