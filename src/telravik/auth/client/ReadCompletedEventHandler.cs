/*
 * Declares the internal delegate signature for handlers that receive a sender and
 * ReadCompletedEventArgs.
 */
namespace telravik.auth.client
{
    internal delegate void ReadCompletedEventHandler(object sender, ReadCompletedEventArgs args);
}
