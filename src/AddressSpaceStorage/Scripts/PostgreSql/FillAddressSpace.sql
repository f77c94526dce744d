-- The object types whose roots AddRoots makes (ids 1, 2, 3, 6 and 7); the rest of the dictionary is loaded apart.
INSERT INTO LIB_TYPE_OBJECTS (IDTYPE_OBJECT, IDTYPE_OBJECT_PARENT, TYPE_OBJECT_NAME, ISDELETE_DIRECTLY) VALUES
  (1, 0, 'Root 1', 0), (2, 0, 'Root 2', 0), (3, 0, 'Root 3', 0), (6, 0, 'Root 6', 0), (7, 0, 'Root 7', 0)
GO
