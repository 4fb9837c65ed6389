-- Schema of the service database (PostgreSQL); the names match ServiceModel.ssdl.

CREATE TABLE "PollFrequency" (
    "PollFrequencyID" int2 PRIMARY KEY,
    "Title" text NOT NULL
);

-- The ids are the values of PollFrequencyEnum.
INSERT INTO "PollFrequency" VALUES
    (1, 'Seconds'), (2, 'Minutes'), (3, 'Hourly'), (4, 'Daily'), (5, 'Weekly'), (6, 'Monthly');

CREATE TABLE "Service" (
    "ServiceID" serial PRIMARY KEY,
    "ServiceName" text NOT NULL,
    "ServiceTypeName" text NOT NULL,
    "PollFrequencyID" int2 NOT NULL REFERENCES "PollFrequency",
    "PollTime" text NOT NULL,
    "LastRunDate" timestamp,
    "IsCancelled" bool NOT NULL DEFAULT false,
    "CreatedByID" int8 NOT NULL,
    "CreatedDate" timestamp NOT NULL DEFAULT localtimestamp,
    "UpdatedByID" int8 NOT NULL,
    "UpdatedDate" timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE "ServiceSetting" (
    "ServiceSettingID" serial PRIMARY KEY,
    "ServiceID" int4 NOT NULL REFERENCES "Service",
    "SettingKey" text NOT NULL,
    "SettingValue" text
);

-- ServiceDatabase reads the rows SystemUserID and SystemEmail.
CREATE TABLE "Setting" (
    "SettingName" text PRIMARY KEY,
    "SettingValue" text,
    "IsCancelled" bool NOT NULL DEFAULT false
);

-- One row a status report: a trace line, or an error with its audit text.
CREATE TABLE "ServiceLog" (
    "ServiceLogID" bigserial PRIMARY KEY,
    "ServiceID" int8,
    "RunDate" timestamp,
    "UpdatedByID" int8,
    "TraceInfo" text,
    "AuditInfo" text
);

CREATE PROCEDURE "Pr_ServiceUpdateStatus"(
    "ServiceID" int8, "RunDate" timestamp, "UpdatedByID" int8, "TraceInfo" text, "AuditInfo" text)
LANGUAGE sql AS $$
    INSERT INTO "ServiceLog" ("ServiceID", "RunDate", "UpdatedByID", "TraceInfo", "AuditInfo")
    VALUES ($1, $2, $3, $4, $5);
    -- A null ServiceID matches no service.
    UPDATE "Service" SET "LastRunDate" = $2, "UpdatedByID" = $3, "UpdatedDate" = localtimestamp
    WHERE "ServiceID" = $1;
$$;
