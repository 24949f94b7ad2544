/*
 * Declares a parameterless, void-returning delegate type, so any matching method can be stored and
 * invoked as a callback.
 */
namespace LANLETRA.HDT.Features.BTHBCodeFlow
{
    public delegate void DoEventsHandler();
}
