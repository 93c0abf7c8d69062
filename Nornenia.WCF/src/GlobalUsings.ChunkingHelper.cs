// ChunkingHelper (the file cache of inPoint.Common) for the files that name it without importing
// inPoint.Common (NorneniaWCF.DocumentCreateEx: ChunkingHelper.GenerateID()).
global using ChunkingHelper = inPoint.Common.ChunkingHelper;
