-- The user of the site, the consoles and the tests: it owns the two databases, which the tests
-- create from 004_ESniperWebServer/esniperweb.sql and 003_Objetos/EsniperPuesto.sql.
CREATE USER IF NOT EXISTS 'esniper'@'localhost' IDENTIFIED BY 'esniper';
CREATE USER IF NOT EXISTS 'esniper'@'127.0.0.1' IDENTIFIED BY 'esniper';
GRANT ALL ON esniperweb.* TO 'esniper'@'localhost';
GRANT ALL ON esniperweb.* TO 'esniper'@'127.0.0.1';
GRANT ALL ON esniperpuesto.* TO 'esniper'@'localhost';
GRANT ALL ON esniperpuesto.* TO 'esniper'@'127.0.0.1';
