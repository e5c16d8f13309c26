-- Schema of the dispatch jobs (WelmeRel.Dispatch), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/*.cs, Notification/DAO/*.cs, Reporting/JobSystemQuery.cs). Same conventions as Privitix.MySQL.sql: the id of
-- a DAO base table is its first column, GetBool columns are TINYINT. The job locations are rows of Privitix's
-- location table; the expression and notifier rows extend WelmeRel.Online's gate_event_expression and notifier.

-- A job: what to do, from where to where (location ids), for whom (user_id) in which application.
CREATE TABLE `job` (
  `job_id` INT NOT NULL AUTO_INCREMENT,
  `job_name` VARCHAR(255) NULL,
  `job_description` TEXT NULL,
  `template_name` VARCHAR(255) NULL,
  `start_location_id` BIGINT NULL,
  `end_location_id` BIGINT NULL,
  `contact_id` INT NULL,
  `user_id` INT NULL,
  `application_id` INT NULL,
  PRIMARY KEY (`job_id`),
  KEY `ix_job_application` (`application_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- An assignment of a job to a worker (user_id, NULL while unassigned) for a time window, with its current state.
CREATE TABLE `job_assignment` (
  `job_assignment_id` INT NOT NULL AUTO_INCREMENT,
  `job_id` INT NULL,
  `user_id` INT NULL,
  `start_time` DATETIME NULL,
  `end_time` DATETIME NULL,
  `reminder_seconds` INT NULL,
  `state` INT NULL,
  `state_modified_date` DATETIME NULL,
  `created` DATETIME NULL DEFAULT CURRENT_TIMESTAMP,
  `modified` DATETIME NULL,
  PRIMARY KEY (`job_assignment_id`),
  KEY `ix_job_assignment_job` (`job_id`),
  KEY `ix_job_assignment_user` (`user_id`, `start_time`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- History of the states of an assignment.
CREATE TABLE `job_assignment_state` (
  `job_assignment_state_id` INT NOT NULL AUTO_INCREMENT,
  `job_assignment_id` INT NULL,
  `modified_date` DATETIME NULL,
  `state` INT NULL,
  PRIMARY KEY (`job_assignment_state_id`),
  KEY `ix_job_assignment_state_assignment` (`job_assignment_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A job sent to a device (the stop the device got, virtual_job_id its own number) and whether the device confirmed it.
CREATE TABLE `job_status` (
  `job_status_id` INT NOT NULL AUTO_INCREMENT,
  `job_id` INT NULL,
  `job_assignment_id` INT NULL,
  `user_id` INT NULL,
  `device_id` INT NULL,
  `virtual_job_id` INT NULL,
  `confirmed` TINYINT NULL,
  PRIMARY KEY (`job_status_id`),
  KEY `ix_job_status_job` (`job_id`),
  KEY `ix_job_status_device` (`device_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A named job template of an application (application_id 0: shared).
CREATE TABLE `job_template` (
  `job_template_id` INT NOT NULL AUTO_INCREMENT,
  `bo_type` VARCHAR(255) NULL,
  `job_template_name` VARCHAR(255) NULL,
  `application_id` INT NULL,
  PRIMARY KEY (`job_template_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The event expression "a job position is reached": the distance in metres that counts as there.
CREATE TABLE `job_expression` (
  `gate_event_expression_id` INT NOT NULL,
  `tolerance` INT NULL,
  PRIMARY KEY (`gate_event_expression_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The notifier that sets a job's state from a message variable: the variable and the values that mean
-- accepted, started and finished.
CREATE TABLE `job_notifier` (
  `notifier_id` INT NOT NULL,
  `variable` VARCHAR(255) NULL,
  `accept_value` VARCHAR(255) NULL,
  `start_value` VARCHAR(255) NULL,
  `finish_value` VARCHAR(255) NULL,
  PRIMARY KEY (`notifier_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
