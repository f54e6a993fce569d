/*
 * Raises ChainedEvent so that several changes can be grouped as one event.
 */
using System;

namespace AudioNote.Util
{
	internal interface IChainedEventSource
	{
		event EventHandler<ChainedEventArgs> ChainedEvent;
	}
}
