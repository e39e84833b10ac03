-- Base de datos de un puesto: dianas, blancos, disparos y tarjetas de tiro.
CREATE DATABASE IF NOT EXISTS esniperpuesto;
USE esniperpuesto;

-- Cada diana del puesto y el blanco con el que se dibuja
CREATE TABLE tDianas (
  codDiana INT PRIMARY KEY,
  codBlanco INT NOT NULL,
  DianasH INT NOT NULL,
  DianasV INT NOT NULL,
  RadioDianas FLOAT NOT NULL,
  AnchoPapel INT NOT NULL,
  AltoPapel INT NOT NULL,
  ColorCentro INT NOT NULL,
  DistNombreDiana INT NOT NULL,
  DisparoDiana INT NOT NULL
);

-- ObjetoExtension vacío: blanco de la consola (su OrderedText); si no, el tipo del add-on
CREATE TABLE blancos (
  codBlanco INT PRIMARY KEY,
  ObjetoExtension VARCHAR(255) NULL
);

-- Disparos registrados (PlayerRecord)
CREATE TABLE Mapeo (
  codId INT AUTO_INCREMENT PRIMARY KEY,
  codCapa INT, codAnillo INT, codAnilloAbs INT, codRayo INT, codRayoAbs INT,
  numValido INT, numDeleted INT, numMaloSig INT, numMaloTim INT, numMaloAmb INT,
  signEstudiada FLOAT, nCapaEstudiada INT, nAnilloEstudiada INT, timEstudiada FLOAT,
  nPuntoEstudiado INT, nRayoEstudiado INT, nValidosEstudiado INT, distXEstudiada FLOAT,
  uxEstudiada INT, uyEstudiada INT, distYEstudiada FLOAT
);

-- Tiradas por día (MatchRecord)
CREATE TABLE Mapeo_Valido (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  X INT, Y INT, Z INT, PosFisica INT, IdComb INT, Aux INT
);

-- Agrupaciones de precisión (LayoutRecord)
CREATE TABLE ValoresCamara (
  ID_ValoresCamara INT AUTO_INCREMENT PRIMARY KEY,
  maxThreshold FLOAT, openingThreashold FLOAT, thresholdDif FLOAT, srchMaxWindow FLOAT,
  nAnilloEstudiada INT, nCapaEstudiada INT, numMaloAmb INT,
  PixelPerPolygon FLOAT, PolygonReductionRate FLOAT
);

CREATE TABLE Incidentes (
  IdInci INT PRIMARY KEY,
  Finalizado CHAR(1) NULL
);

CREATE TABLE disparospunterias (
  codDisparo INT AUTO_INCREMENT PRIMARY KEY,
  codAgrupacion INT, horizontal FLOAT, vertical FLOAT, codigo INT,
  CodBlanco INT, DisparoRealizado INT
);

-- Lista de dianas que se ofrece al tirador
CREATE TABLE TiradaDianas (
  Codigo INT PRIMARY KEY,
  Descripcion VARCHAR(100),
  TB INT, N INT, Color INT NULL, CodCls INT NULL
);

CREATE TABLE TiradaDianasV (
  CodDiana INT,
  TV FLOAT
);

-- Tarjetas de tiro (ShooterRecord): cada valor que no es NULL se aplica al disparo
CREATE TABLE TarjetasTiro (
  CodTarjeta INT PRIMARY KEY,
  Arma INT NULL, Distancia INT NULL, Luz INT NULL, Municion INT NULL, Optica INT NULL,
  Posicion INT NULL, Propulsion INT NULL, Presion INT NULL, Temperatura INT NULL, Viento INT NULL
);
