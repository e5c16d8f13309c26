-- Schema of the area search (WelmeRel.AreaSearch), MySQL/MariaDB dialect, written from the code's SQL
-- (DAO/AreaSearchDAO.cs, DAO/AreaSearchWriterDAO.cs). The writer reads LAST_INSERT_ID() after its
-- INSERTs, so both tables have an AUTO_INCREMENT id as first column.

-- A search: who asked (user, application, view), the time window, the rectangle, an optional event rule,
-- and its progress as the search command writes it (progress_percent, done, err_msg, and the queued
-- command that runs it: device_id, cmd_queue_item_id).
CREATE TABLE `areasearch_queries` (
  `areasearch_query_id` INT NOT NULL AUTO_INCREMENT,
  `user_id` INT NOT NULL,
  `application_id` INT NOT NULL,
  `gate_view_id` INT NOT NULL,
  `start_time` DATETIME NOT NULL,
  `end_time` DATETIME NOT NULL,
  `south` DOUBLE NOT NULL,
  `north` DOUBLE NOT NULL,
  `west` DOUBLE NOT NULL,
  `east` DOUBLE NOT NULL,
  `gate_event_expression_evaluator_id` INT NULL,
  `progress_percent` INT NOT NULL DEFAULT 0,
  `done` INT NOT NULL DEFAULT 0,
  `err_msg` TEXT NULL,
  `device_id` INT NULL,
  `cmd_queue_item_id` INT NULL,
  PRIMARY KEY (`areasearch_query_id`),
  KEY `ix_areasearch_queries_user` (`application_id`, `user_id`, `gate_view_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A match: the part of a track (track_info) that was inside the rectangle (and the rule) within the window.
CREATE TABLE `areasearch_results` (
  `result_id` INT NOT NULL AUTO_INCREMENT,
  `areasearch_query_id` INT NOT NULL,
  `track_info_id` INT NOT NULL,
  `start_time` DATETIME NOT NULL,
  `end_time` DATETIME NOT NULL,
  PRIMARY KEY (`result_id`),
  KEY `ix_areasearch_results_query` (`areasearch_query_id`, `result_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;
