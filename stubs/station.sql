-- The host's STATION table and the bins of crib 1 (carousels 1 to 3, carousel 3 a locker zone), for the example.
CREATE TABLE STATION (CribBin TEXT, Crib INTEGER, Item TEXT, BinQuantity INTEGER, BinCapacity INTEGER, BinType INTEGER);
INSERT INTO STATION VALUES
    ('01-1-001', 1, 'A', 2, 10, NULL),
    ('01-1-002', 1, 'B', NULL, 5, NULL),
    ('01-2-001', 1, 'A', 10, 10, NULL),
    ('01-2-002', 1, NULL, 0, 10, NULL),
    ('01-2-003', 1, 'C', 1, 4, 1),
    ('01-2-004', 1, 'B', 3, 8, NULL),
    ('01-3-L01', 1, 'D', 0, 1, NULL),
    ('02-1-001', 2, 'A', 0, 10, NULL);
