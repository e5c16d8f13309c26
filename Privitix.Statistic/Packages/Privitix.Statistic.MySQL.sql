-- Schema of the usage statistics (Privitix.Statistic), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/StatisticDAOSQL.cs, DAO/UsageStatisticDAO.cs). Same conventions as Privitix.MySQL.sql: the id of a table
-- the DAO inserts into and reads LAST_INSERT_ID() of is its first column and AUTO_INCREMENT.

-- A statistic key: its name and the .NET type name of its values.
CREATE TABLE `statistic_key` (
  `key_id` INT NOT NULL AUTO_INCREMENT,
  `name` VARCHAR(255) NOT NULL,
  `type` VARCHAR(255) NULL,
  PRIMARY KEY (`key_id`),
  UNIQUE KEY `ux_statistic_key_name` (`name`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A value, as text.
CREATE TABLE `statistic_data` (
  `data_id` INT NOT NULL AUTO_INCREMENT,
  `value` TEXT NULL,
  PRIMARY KEY (`data_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The value of a key in a session.
CREATE TABLE `usage_statistic` (
  `session_id` INT NOT NULL,
  `key_id` INT NOT NULL,
  `data_id` INT NOT NULL,
  PRIMARY KEY (`session_id`, `key_id`),
  KEY `ix_usage_statistic_data` (`data_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
