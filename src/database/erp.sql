CREATE VIEW PurchaseRequestsEditableList AS
SELECT Id, DocumentNumber, Description, Amount, InChargeUserId, GrantingUserId FROM PurchaseRequests WHERE IsDeleted = 0;

INSERT INTO ComboBoxItems (Id, Name) VALUES
(1, 'Bom'), (2, 'ExternalBom'), (3, 'OrderConfirmation'), (4, 'Quote'), (5, 'TripDocument'), (6, 'Invoice'), (7, 'DDT');

INSERT INTO PdfTemplates (Id, IsDeleted, TypeId) VALUES (1, 0, 1), (2, 0, 2), (3, 0, 3), (4, 0, 4), (5, 0, 5), (6, 0, 6), (7, 0, 7);

INSERT INTO FefcoBoxes (Id, Code, SheetLengthExpression, SheetWidthExpression) VALUES (1, '0201', '2*L+2*W+50', 'W+H+6');

INSERT INTO Costs (Id, Name, MarkupPercent) VALUES (1, 'A', '30.0'), (2, 'B', '20.0'), (3, 'C', '10.0');

INSERT INTO SummaryStructureDetails (Id, Name, CostPerSquareMeter) VALUES (1, 'Stampa', '0.08'), (2, 'Fustellatura', '0.05'), (3, 'Incollatura', '0.03');
