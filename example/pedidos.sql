-- Database of the example and the tests, for the stand-in SQL Server in stubs/SqlServer.
CREATE TABLE Clientes (Cve_Cliente TEXT PRIMARY KEY, PwdInternet TEXT, Cve_EmpresaCte TEXT, Nombre TEXT);
INSERT INTO Clientes VALUES ('C001', 'secreto', 'EMP01', 'Abarrotes Lupita'), ('C002', 'clave', 'EMP02', 'Ferretería Núñez');

CREATE TABLE Pedidos (Folio TEXT PRIMARY KEY, Cve_Cliente TEXT, Fecha TEXT, Total REAL, Estatus TEXT);
INSERT INTO Pedidos VALUES
    ('P100', 'C001', '2026-11-02', 1250.5, 'Capturado'),
    ('P101', 'C001', '2026-11-15', 380, 'Capturado'),
    ('P200', 'C002', '2026-11-20', 99.9, 'Surtido');

CREATE TABLE Procedures (Name TEXT PRIMARY KEY, Body TEXT);
INSERT INTO Procedures VALUES
    ('sp_ValidaCliente', 'SELECT Cve_EmpresaCte FROM Clientes WHERE Cve_Cliente = @cve_cliente AND PwdInternet = @PwdInternet'),
    ('sp_ResumenPedidos', 'SELECT Folio, Fecha, Total, Estatus FROM Pedidos WHERE Cve_Cliente = @cve_cliente ORDER BY Folio'),
    ('sp_ActualizaPedido', 'UPDATE Pedidos SET Estatus = @estatus WHERE Folio = @folio; SELECT changes() AS Filas');
