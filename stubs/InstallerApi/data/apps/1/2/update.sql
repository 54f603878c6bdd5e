UPDATE Settings SET Description = Name WHERE Description IS NULL
