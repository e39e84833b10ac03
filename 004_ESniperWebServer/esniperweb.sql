-- Base de datos de la web: puestos, mensajes con las consolas y cámaras.
CREATE DATABASE IF NOT EXISTS esniperweb;
USE esniperweb;

CREATE TABLE puestos (
  id_puesto INT AUTO_INCREMENT PRIMARY KEY,
  admin INT NOT NULL DEFAULT 0,
  -- nombre del puesto; en el puesto de administración es la contraseña
  puesto VARCHAR(100) NOT NULL
);

-- origen 0: de la web a la consola del puesto; 1: de la consola a la web; 2: de la web al lanzador
CREATE TABLE mensajes (
  id_mensaje INT AUTO_INCREMENT PRIMARY KEY,
  origen INT NOT NULL,
  id_puesto INT NOT NULL,
  comando VARCHAR(100) NOT NULL,
  mensaje TEXT NOT NULL
);

CREATE TABLE parametros_puesto (
  id_parametro INT AUTO_INCREMENT PRIMARY KEY,
  id_puesto INT NOT NULL,
  id_camara INT NULL,
  ruta_trabajo VARCHAR(500) NOT NULL,
  idioma VARCHAR(10) NULL
);

CREATE TABLE modelos_camara (
  id_modelo INT AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL,
  uid VARCHAR(50) NOT NULL
);

CREATE TABLE camaras (
  id_camara INT AUTO_INCREMENT PRIMARY KEY,
  nombre VARCHAR(100) NOT NULL,
  id_modelo INT NOT NULL
);

CREATE TABLE parametros_modelo (
  id_parametro INT AUTO_INCREMENT PRIMARY KEY,
  id_modelo INT NOT NULL,
  nombre_en VARCHAR(100) NOT NULL,
  nombre_es VARCHAR(100) NOT NULL,
  UID INT NOT NULL
);

CREATE TABLE parametros_camara (
  id_parametro INT AUTO_INCREMENT PRIMARY KEY,
  id_camara INT NOT NULL,
  nombre_en VARCHAR(100) NOT NULL,
  nombre_es VARCHAR(100) NOT NULL,
  UID INT NOT NULL,
  valor VARCHAR(500) NULL
);

-- El puesto de administración, con su contraseña inicial
INSERT INTO puestos(admin, puesto) VALUES (1, 'admin');
-- El modelo de las cámaras locales del equipo
INSERT INTO modelos_camara(id_modelo, nombre, uid) VALUES (1, 'Local', 'CCD0641E-1112-471A-AD01-DF4CEDC8227A');
