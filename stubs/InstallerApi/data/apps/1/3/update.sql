INSERT INTO Pages (Title) SELECT Value FROM Settings WHERE Name = 'SiteTitle' AND NOT EXISTS (SELECT 1 FROM Pages)
