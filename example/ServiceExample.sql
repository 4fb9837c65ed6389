-- The example's rows for "BackEnd.exe database": the system user, the EchoWorker job with its
-- Message setting, and a job whose type does not exist.
INSERT INTO "Setting" ("SettingName", "SettingValue") VALUES
    ('SystemUserID', '1'), ('SystemEmail', 'system@example.com');

INSERT INTO "Service" ("ServiceName", "ServiceTypeName", "PollFrequencyID", "PollTime", "CreatedByID", "UpdatedByID") VALUES
    ('Echo', 'Example.EchoWorker, Example', 1, '00:00:05', 1, 1),
    ('Missing', 'Example.MissingWorker, Example', 1, '00:00:05', 1, 1);

INSERT INTO "ServiceSetting" ("ServiceID", "SettingKey", "SettingValue")
    SELECT "ServiceID", 'Message', 'Hello from the database job' FROM "Service" WHERE "ServiceName" = 'Echo';
