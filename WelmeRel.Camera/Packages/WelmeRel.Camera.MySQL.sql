-- Schema of the camera plug-in (WelmeRel.Camera), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/PictureReaderDAO.cs, DAO/PictureWriterDAO.cs).

-- One picture of a device: how many packages it has and how many came so far.
CREATE TABLE `camera_picture` (
  `camera_picture_id` INT NOT NULL AUTO_INCREMENT,
  `picture_id` VARCHAR(255) NOT NULL,
  `device_id` INT NOT NULL,
  `picture_time_stamp` DATETIME NULL,
  `track_data_id` BIGINT NULL,
  `total_packages` INT NOT NULL,
  `received_packages` INT NOT NULL,
  `camera_port` INT NULL,
  `picture_name` VARCHAR(255) NULL,
  `created` DATETIME NULL,
  PRIMARY KEY (`camera_picture_id`),
  UNIQUE KEY `ix_camera_picture_device` (`device_id`, `picture_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- The data of one package of a picture (package_index from 1).
CREATE TABLE `camera_picture_data` (
  `camera_picture_data_id` INT NOT NULL AUTO_INCREMENT,
  `camera_picture_id` INT NOT NULL,
  `package_index` INT NOT NULL,
  `data` MEDIUMBLOB NULL,
  PRIMARY KEY (`camera_picture_data_id`),
  KEY `ix_camera_picture_data_picture` (`camera_picture_id`, `package_index`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
