CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE dbo."BundleVersions" (
    "Id" serial PRIMARY KEY,
    "UserId" uuid NOT NULL,
    "Created" integer NOT NULL,
    "Reason" text
);

CREATE TABLE dbo."BundleItems" (
    "Platform" smallint NOT NULL,
    "Name" text NOT NULL,
    "Version" integer NOT NULL,
    "FilePath" text,
    "ChangedAt" integer NOT NULL,
    "Crc" text,
    "Manifest" text,
    PRIMARY KEY ("Platform", "Name", "Version")
);
