-- Schema of the crash plug-in (WelmeRel.Crash), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/CrashReaderDAO.cs, DAO/CrashWriterDAO.cs).

-- A crash record of a user (device): crash time, position, sample window and packet progress
-- (status 0 incomplete, 1 complete).
CREATE TABLE `crash` (
  `crash_id` INT NOT NULL AUTO_INCREMENT,
  `user_id` INT NOT NULL,
  `crash_time_stamp` DATETIME NOT NULL,
  `start_milis` INT NULL,
  `end_milis` INT NULL,
  `longitude` DOUBLE NULL,
  `latitude` DOUBLE NULL,
  `total_packets` INT NULL,
  `last_packet` INT NULL,
  `status` INT NULL,
  PRIMARY KEY (`crash_id`),
  KEY `ix_crash_user_time` (`user_id`, `crash_time_stamp`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- One accelerometer sample of a crash record (item_index from 1).
CREATE TABLE `crash_data_item` (
  `crash_data_item_id` INT NOT NULL AUTO_INCREMENT,
  `crash_id` INT NOT NULL,
  `item_index` INT NOT NULL,
  `x` DOUBLE NULL,
  `y` DOUBLE NULL,
  `z` DOUBLE NULL,
  PRIMARY KEY (`crash_data_item_id`),
  KEY `ix_crash_data_item_crash` (`crash_id`, `item_index`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
