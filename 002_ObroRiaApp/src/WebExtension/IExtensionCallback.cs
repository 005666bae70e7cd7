/*
 * Internal contract with a single method, Send, that takes a string message.
 */
namespace ObroRia.App.WebExtension
{
    internal interface IExtensionCallback
    {
        void Send(string message);
    }
}
