/*
 * How a document is opened: integrated, in a new window or in the same window, optionally at its
 * own position.
 */
using System;

namespace Nornenia.API
{
	[Serializable]
	public enum OpenDocumentStyle
    {	Integrated = 0,
		NewWindow = 1,
        SameWindow = 2,
        NewWindowAtOwnPosition = 3,
        SameWindowAtOwnPosition = 4}
}
