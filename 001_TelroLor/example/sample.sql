-- Sample data for the example: one user and two stock cards.
INSERT INTO uzivatel (iuzivatelid, iuzivatelkey, clogin) VALUES (1, 1, 'novak');
INSERT INTO sklkarta (isklkartakey, ctyp, ckod, cnazev, cmjednid, ycenaprod, ykcproddph) VALUES (1, 'S', 'A1', 'Jablka', 'kg', 100, 121);
INSERT INTO sklkarta (isklkartakey, ctyp, ckod, cnazev, cmjednid, ycenaprod, ykcproddph) VALUES (2, 'S', 'B2', 'Hrušky', 'kg', 50, 60.5);
