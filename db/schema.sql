-- Base de datos de la calculadora en PostgreSQL: tablas, vistas, procedimientos, objetos de
-- compatibilidad con el SQL que escribe EF y las filas de permisos que nombra el codigo.
DROP SCHEMA IF EXISTS dbo CASCADE;
CREATE SCHEMA dbo;
SET search_path = dbo, public;

CREATE TABLE "CAL_Sales" ("idSales" serial PRIMARY KEY, "division" varchar(100), "subDivision" varchar(100),
  "comercialGroup" varchar(100), "family" varchar(100), "subFamily" varchar(100), "season" varchar(50),
  "typeSize" varchar(50), "size" varchar(20), "sales" numeric(18,2) NOT NULL DEFAULT 0, "share" numeric(18,4) NOT NULL DEFAULT 0);
CREATE TABLE "CAL_ProcessTera" ("idProcessTera" serial PRIMARY KEY, "mxUser" varchar(50), "season" varchar(50),
  "startHour" timestamp NOT NULL, "endHour" timestamp, "running" boolean NOT NULL, "correct" boolean);
CREATE TABLE "CAL_MenuItems" ("id" int PRIMARY KEY, "item" varchar(100), "itemParent" int REFERENCES "CAL_MenuItems",
  "appController" varchar(100), "appView" varchar(100));
CREATE TABLE "CAL_PackAQuantity" ("idPackAQuantity" serial PRIMARY KEY, "division" varchar(100), "subDivision" varchar(100),
  "comercialGroup" varchar(100), "family" varchar(100), "subFamily" varchar(100), "typeSize" varchar(50), "quantity" int NOT NULL);
CREATE TABLE "CAL_SizeScale" ("typeSize" varchar(50), "size" varchar(20), "SizeOrder" int NOT NULL, PRIMARY KEY ("typeSize", "size"));
CREATE TABLE "CAL_CommercialStructure" ("division" varchar(100), "subDivision" varchar(100), "comercialGroup" varchar(100),
  "family" varchar(100), "subFamily" varchar(100), PRIMARY KEY ("division", "subDivision", "comercialGroup", "family", "subFamily"));
CREATE TABLE "CAL_SEC_Profile" ("id" serial PRIMARY KEY, "profile" varchar(50) NOT NULL UNIQUE);
CREATE TABLE "CAL_SEC_Activity" ("id" serial PRIMARY KEY, "activity" varchar(100) NOT NULL UNIQUE, "description" varchar(200),
  "module" varchar(50), "idMenu" int REFERENCES "CAL_MenuItems");
CREATE TABLE "CAL_SEC_Group" ("id" serial PRIMARY KEY, "groupAD" varchar(100) NOT NULL, "idProfile" int NOT NULL REFERENCES "CAL_SEC_Profile");
CREATE TABLE "CAL_SEC_Permission" ("idActivity" int REFERENCES "CAL_SEC_Activity", "idProfile" int REFERENCES "CAL_SEC_Profile",
  PRIMARY KEY ("idActivity", "idProfile"));
CREATE TABLE "CAL_Params" ("idParam" serial PRIMARY KEY, "paramCode" varchar(50), "paramName" varchar(200), "paramValue" varchar(100),
  "paramGroup" int NOT NULL, "season" varchar(50), "division" varchar(100), "enabled" boolean NOT NULL DEFAULT true);
CREATE TABLE "CAL_Logs" ("idLog" serial PRIMARY KEY, "mxUser" varchar(50), "type" varchar(100), "descriptionLog" text, "logDate" timestamp NOT NULL);
CREATE TABLE "CAL_LogsHistoric" ("idLogHistoric" serial PRIMARY KEY, "mxUser" varchar(50), "param" varchar(100), "season" varchar(50),
  "oldValue" varchar(100), "newValue" varchar(100), "changeDate" timestamp NOT NULL);

CREATE VIEW "CAL_VIEW_SizeScale" AS SELECT "typeSize", "size", "SizeOrder" FROM "CAL_SizeScale";
CREATE VIEW "CAL_VIEW_CommercialStructure" AS
  SELECT "division", "subDivision", "comercialGroup", "family", "subFamily" FROM "CAL_CommercialStructure";
CREATE VIEW "CAL_VIEW_Permissions" AS
  SELECT p."profile", a."id", a."activity", a."description", a."module", m."id" AS "menu", m."item", m."itemParent", m."appController", m."appView"
  FROM "CAL_SEC_Permission" s JOIN "CAL_SEC_Profile" p ON p."id" = s."idProfile" JOIN "CAL_SEC_Activity" a ON a."id" = s."idActivity"
  LEFT JOIN "CAL_MenuItems" m ON m."id" = a."idMenu";

CREATE FUNCTION "SP_CAL_Logs"("mxUser" text, "type" text, "descriptionLog" text) RETURNS void LANGUAGE sql AS $$
  INSERT INTO dbo."CAL_Logs" ("mxUser", "type", "descriptionLog", "logDate") VALUES ($1, $2, $3, now());
$$;

CREATE FUNCTION "SP_CAL_LogsHistoric"(INOUT "Result" text, "umx" text, "param" text, "season" text, "oldValue" text, "newValue" text) LANGUAGE sql AS $$
  INSERT INTO dbo."CAL_LogsHistoric" ("mxUser", "param", "season", "oldValue", "newValue", "changeDate") VALUES ($2, $3, $4, $5, $6, now());
  SELECT 'OK'::text;
$$;

-- Copia los parametros de la ultima temporada dada de alta en la division a la temporada nueva.
CREATE FUNCTION "SP_CAL_NewParams"(INOUT "Result" text, "season" text, "division" text) LANGUAGE sql AS $$
  INSERT INTO dbo."CAL_Params" ("paramCode", "paramName", "paramValue", "paramGroup", "season", "division", "enabled")
  SELECT "paramCode", "paramName", "paramValue", "paramGroup", $2, "division", "enabled" FROM dbo."CAL_Params"
  WHERE "division" = $3 AND "season" = (SELECT "season" FROM dbo."CAL_Params" WHERE "division" = $3 ORDER BY "idParam" DESC LIMIT 1);
  SELECT 'OK'::text;
$$;

-- Share de cada talla: sus ventas sobre el total de su nodo de producto y tipo de talla.
CREATE FUNCTION "SP_CAL_SalesShare"("weeks" int, "season" text) RETURNS void LANGUAGE sql AS $$
  UPDATE dbo."CAL_Sales" s SET "share" = CASE WHEN t."total" = 0 THEN 0 ELSE s."sales" / t."total" END
  FROM (SELECT "division", "subDivision", "comercialGroup", "family", "subFamily", "typeSize", SUM("sales") AS "total"
        FROM dbo."CAL_Sales" WHERE "season" = $2 GROUP BY 1, 2, 3, 4, 5, 6) t
  WHERE s."season" = $2 AND s."division" = t."division" AND s."subDivision" = t."subDivision" AND s."comercialGroup" = t."comercialGroup"
    AND s."family" = t."family" AND s."subFamily" = t."subFamily" AND s."typeSize" = t."typeSize";
$$;

-- Compatibilidad con el SQL de SQL Server que escribe EF: bit comparado con enteros, LEN y CHARINDEX.
CREATE FUNCTION bool_eq_int(boolean, int) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 = ($2 <> 0)';
CREATE FUNCTION int_eq_bool(int, boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT ($1 <> 0) = $2';
CREATE FUNCTION bool_ne_int(boolean, int) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT $1 <> ($2 <> 0)';
CREATE FUNCTION int_ne_bool(int, boolean) RETURNS boolean IMMUTABLE LANGUAGE sql AS 'SELECT ($1 <> 0) <> $2';
CREATE OPERATOR dbo.= (LEFTARG = boolean, RIGHTARG = int, FUNCTION = bool_eq_int, COMMUTATOR = OPERATOR(dbo.=), NEGATOR = OPERATOR(dbo.<>));
CREATE OPERATOR dbo.= (LEFTARG = int, RIGHTARG = boolean, FUNCTION = int_eq_bool, COMMUTATOR = OPERATOR(dbo.=), NEGATOR = OPERATOR(dbo.<>));
CREATE OPERATOR dbo.<> (LEFTARG = boolean, RIGHTARG = int, FUNCTION = bool_ne_int, COMMUTATOR = OPERATOR(dbo.<>), NEGATOR = OPERATOR(dbo.=));
CREATE OPERATOR dbo.<> (LEFTARG = int, RIGHTARG = boolean, FUNCTION = int_ne_bool, COMMUTATOR = OPERATOR(dbo.<>), NEGATOR = OPERATOR(dbo.=));
CREATE FUNCTION len(text) RETURNS int IMMUTABLE LANGUAGE sql AS 'SELECT length(rtrim($1))';
CREATE FUNCTION charindex(text, text) RETURNS int IMMUTABLE LANGUAGE sql AS 'SELECT strpos($2, $1)';

-- Menu, actividades, perfiles y grupos del directorio.
INSERT INTO "CAL_MenuItems" VALUES (1, 'Dashboard', NULL, 'Dashboard', 'Index'), (2, 'Parámetros', NULL, 'Inputs', 'Index'),
  (3, 'Permisos', NULL, 'Config', 'Index'), (4, 'Pack A', NULL, 'PackA', 'Index');
INSERT INTO "CAL_SEC_Activity" ("activity", "description", "module", "idMenu") VALUES
  ('MENU_DASHBOARD', 'Menú Dashboard', 'MENU', 1),
  ('DASHBOARD_EDIT_SHARE', 'Editar share', 'DASHBOARD', NULL),
  ('DASHBOARD_HITORICAL', 'Cargar histórico', 'DASHBOARD', NULL),
  ('DASHBOARD_NEW_SHARE', 'Agregar share', 'DASHBOARD', NULL),
  ('PACKA_EXPORT', 'Exportar pack A', 'PACKA', NULL),
  ('MENU_INPUTS', 'Menú Parámetros', 'MENU', 2),
  ('INPUTS_NEW_SEASON', 'Nueva temporada', 'INPUTS', NULL),
  ('INPUTS_UPDATE_SEASON', 'Actualizar parámetros', 'INPUTS', NULL),
  ('MENU_CONFIG_ACTIVITIES', 'Menú Permisos', 'MENU', 3),
  ('CONFIG_ACTIVITIES', 'Editar permisos', 'CONFIG', NULL),
  ('MENU_PACKA', 'Menú Pack A', 'MENU', 4),
  ('PACKA_EDIT', 'Editar pack A', 'PACKA', NULL);
INSERT INTO "CAL_SEC_Profile" ("profile") VALUES ('ROOT'), ('CONSULTA');
INSERT INTO "CAL_SEC_Permission" SELECT a."id", p."id" FROM "CAL_SEC_Activity" a, "CAL_SEC_Profile" p
  WHERE p."profile" = 'ROOT' OR a."module" = 'MENU';
INSERT INTO "CAL_SEC_Group" ("groupAD", "idProfile") SELECT 'GRP_CALCULADORA_ADMIN', "id" FROM "CAL_SEC_Profile" WHERE "profile" = 'ROOT';
INSERT INTO "CAL_SEC_Group" ("groupAD", "idProfile") SELECT 'GRP_CALCULADORA_CONSULTA', "id" FROM "CAL_SEC_Profile" WHERE "profile" = 'CONSULTA';
