// Name bindings for part 011 (C# global using aliases; no first-commit line changes):
// - ItemURI lives in Nornenia.API (part 015); some files of this part name it with only the
//   Nornenia.Unify.CommonItemURI using.
// - NameValue: the part's index items hold Nornenia.API.NameValue (see IndexItem); a second type of
//   that name in Nornenia.Unify.CommonItemURI made the files that import both ambiguous.
// - FieldType: the only use in this part is NEST's sort type (FieldSort.UnmappedType).
// - DbAccess: the part's spelling of the static database helper class Nornenia.DB.DBAccess.
global using ItemURI = Nornenia.API.ItemURI;
global using NameValue = Nornenia.API.NameValue;
global using FieldType = Nest.FieldType;
global using DbAccess = Nornenia.DB.DBAccess;
