-- Datos de negocio de prueba (no son reales): estructura comercial, escalas de tallas, parametros
-- de dos temporadas del año en curso, ventas y pack A. Las temporadas son nombre + ' ' + año.
SET search_path = dbo, public;
INSERT INTO "CAL_CommercialStructure" VALUES ('Mujer', 'Moda', 'Punto', 'Jerseys', 'Cuello alto'),
  ('Mujer', 'Moda', 'Tejido', 'Pantalones', 'Vaqueros'), ('Hombre', 'Sport', 'Punto', 'Camisetas', 'Manga corta'),
  ('Hombre', 'Sport', 'Tejido', 'Pantalones', 'Chinos');
INSERT INTO "CAL_SizeScale" VALUES ('LETRAS', 'XS', 1), ('LETRAS', 'S', 2), ('LETRAS', 'M', 3), ('LETRAS', 'L', 4), ('LETRAS', 'XL', 5),
  ('NUMERICA', '36', 1), ('NUMERICA', '38', 2), ('NUMERICA', '40', 3), ('NUMERICA', '42', 4), ('NUMERICA', '44', 5);
INSERT INTO "CAL_Params" ("paramCode", "paramName", "paramValue", "paramGroup", "season", "division", "enabled")
  SELECT p.code, p.name, p.value, p.grp, t.name || ' ' || extract(year FROM now())::int, d.division, true
  FROM (VALUES ('SEMANAS', 'Semanas de histórico', '12', 1), ('SHARE_MIN', 'Share mínimo por talla', '0.05', 1),
               ('PACKA_MIN', 'Mínimo de prendas en pack A', '6', 2), ('REDONDEO', 'Redondeo de unidades', '1', 2)) p(code, name, value, grp),
       (VALUES ('OI'), ('PV')) t(name), (SELECT DISTINCT "division" FROM "CAL_CommercialStructure") d;
-- Ventas de la temporada PV del año en curso: tallas de letras en punto, numericas en tejido.
INSERT INTO "CAL_Sales" ("division", "subDivision", "comercialGroup", "family", "subFamily", "season", "typeSize", "size", "sales", "share")
  SELECT c."division", c."subDivision", c."comercialGroup", c."family", c."subFamily", 'PV ' || extract(year FROM now())::int,
         s."typeSize", s."size", 100 * (3 - abs(3 - s."SizeOrder")), (3 - abs(3 - s."SizeOrder")) / 9.0
  FROM "CAL_CommercialStructure" c JOIN "CAL_SizeScale" s ON s."typeSize" = CASE c."comercialGroup" WHEN 'Punto' THEN 'LETRAS' ELSE 'NUMERICA' END;
INSERT INTO "CAL_PackAQuantity" ("division", "subDivision", "comercialGroup", "family", "subFamily", "typeSize", "quantity")
  SELECT c.*, s."typeSize", 6 FROM "CAL_CommercialStructure" c, (SELECT DISTINCT "typeSize" FROM "CAL_SizeScale") s;
