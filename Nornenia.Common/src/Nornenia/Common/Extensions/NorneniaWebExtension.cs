/*
 * Contract for handlers of named web events, with event-category metadata.
 */
using System;

namespace Nornenia.Common.Extensions
{
	public interface INorneniaWebExtension
	{
		bool WebEvent(string eventName, EventArgs eventArgs);
	}

	public interface INorneniaWebExtensionMetadata
	{
		string EventCategory { get; }
	}
}
