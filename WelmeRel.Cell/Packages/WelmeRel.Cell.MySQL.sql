-- Schema of the GSM cell provider (WelmeRel.Cell), MySQL/MariaDB dialect, written from the code's SQL
-- (Directory/DAO/*.cs.cs). Same conventions as Privitix.MySQL.sql: the id of a DAO base table is its first column,
-- a track point is time_stamp, longitude, latitude, altitude, ground_speed, heading, valid. The DAOs override BOType,
-- so the tables have no bo_type.

-- A measure of a cell by a device: the cell (MCC, MNC, cell ID, their hash), the signal level and where the device was.
CREATE TABLE `cell_measure` (
  `cell_measure_id` BIGINT NOT NULL AUTO_INCREMENT,
  `mcc` INT NULL,
  `mnc` INT NULL,
  `cellid` INT NULL,
  `signal_level` DOUBLE NULL,
  `cell_hash` BIGINT NULL,
  `time_stamp` DATETIME NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `ground_speed` DOUBLE NULL,
  `heading` DOUBLE NULL,
  `valid` TINYINT NULL,
  `user_id` INT NULL,
  `device_id` INT NULL,
  PRIMARY KEY (`cell_measure_id`),
  KEY `ix_cell_measure_hash` (`cell_hash`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The position of a cell tower (calculated from the measures or given by a source) and its proximity.
CREATE TABLE `cell_tower` (
  `cell_tower_id` INT NOT NULL AUTO_INCREMENT,
  `mcc` INT NULL,
  `mnc` INT NULL,
  `cellid` INT NULL,
  `cell_hash` BIGINT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `altitude` DOUBLE NULL,
  `proximity` DOUBLE NULL,
  `modified` DATETIME NULL,
  `calculated` DATETIME NULL,
  `source` INT NULL,
  PRIMARY KEY (`cell_tower_id`),
  KEY `ix_cell_tower_hash` (`cell_hash`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
