using System;
using System.Reflection;
using System.Runtime.InteropServices;

// Allgemeine Informationen über eine Assembly werden über die folgenden 
// Attribute gesteuert. Ändern Sie diese Attributwerte, um die Informationen zu ändern,
// die einer Assembly zugeordnet sind.
[assembly: AssemblyTitle("SearchEngine")]

// Durch Festlegen von ComVisible auf FALSE werden die Typen in dieser Assembly für COM-Komponenten unsichtbar.  
// Wenn Sie auf einen Typ in dieser Assembly von 
// COM zugreifen müssen, setzen Sie das ComVisible-Attribut für diesen Typ auf TRUE.
[assembly: ComVisible(false)]


// Die folgenden GUID bestimmt die ID der Typbibliothek, wenn dieses Projekt für COM verfügbar gemacht wird
[assembly: Guid("e0e49e27-4d0b-44aa-8de9-1a731e929faf")]
