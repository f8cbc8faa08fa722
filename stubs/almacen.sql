-- Stand-in for the Teradata sales warehouse: weekly sales per division, subdivision, commercial
-- group, family, subfamily, season, size type and size, for the seasons OI and PV of last year and
-- this year, weeks 1 to 20. GetDatosTD reads it through the connection string "Teradata".
CREATE TABLE weeklysales (division varchar(100), subdivision varchar(100), comercialgroup varchar(100), family varchar(100),
  subfamily varchar(100), season varchar(50), typesize varchar(50), size varchar(20), week int, sales numeric(18,2));
INSERT INTO weeklysales
  SELECT c.*, t.name || ' ' || y.year, s.typesize, s.size, w.week, 10 * s.ord + w.week
  FROM (VALUES ('Mujer', 'Moda', 'Punto', 'Jerseys', 'Cuello alto'), ('Mujer', 'Moda', 'Tejido', 'Pantalones', 'Vaqueros'),
               ('Hombre', 'Sport', 'Punto', 'Camisetas', 'Manga corta'), ('Hombre', 'Sport', 'Tejido', 'Pantalones', 'Chinos')) c,
       (VALUES ('LETRAS', 'S', 1), ('LETRAS', 'M', 2), ('LETRAS', 'L', 3)) s(typesize, size, ord),
       (VALUES ('OI'), ('PV')) t(name), (SELECT extract(year FROM now())::int + i AS year FROM generate_series(-1, 0) i) y,
       generate_series(1, 20) w(week);
