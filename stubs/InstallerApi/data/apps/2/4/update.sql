-- Artisan 4.0 takes over the Artisan Portal database
UPDATE Settings SET Value = 'Artisan 4.0' WHERE Name = 'Product'
