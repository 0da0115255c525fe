-- Stand-in for the application server's database: the smallest schema and rows its calls need.
CREATE TABLE users (code TEXT PRIMARY KEY, password TEXT NOT NULL, name TEXT NOT NULL);
INSERT INTO users VALUES ('ADMIN', 'admin123', 'Administrador');
INSERT INTO users VALUES ('JPEREZ', 'clave456', 'Juan Perez');

CREATE TABLE programs (code TEXT PRIMARY KEY, path TEXT NOT NULL);
INSERT INTO programs VALUES ('NOMINA', 'C:\Programas\Nomina.exe');
INSERT INTO programs VALUES ('PERSONAL', 'C:\Programas\Personal.exe');

CREATE TABLE program_exits (program TEXT NOT NULL, user_code TEXT, exited_at DATETIME NOT NULL);

CREATE TABLE rmt_requests (company TEXT, user_code TEXT, data TEXT);

CREATE TABLE employees (id INTEGER PRIMARY KEY, name TEXT NOT NULL, company TEXT);
INSERT INTO employees VALUES (1, 'Ana Gomez', 'EMP01');
INSERT INTO employees VALUES (2, 'Luis Rojas', 'EMP01');
INSERT INTO employees VALUES (3, 'Marta Diaz', 'EMP02');
