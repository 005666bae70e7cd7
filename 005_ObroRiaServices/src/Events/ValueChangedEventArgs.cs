/*
 * Generic event data carrying just the new value of type T.
 */
namespace ObroRia.Services.Events
{
    public class ValueChangedEventArgs<T>
    {
        public T NewValue { get; }

        public ValueChangedEventArgs(T newValue)
        {
            NewValue = newValue;
        }
    }
}
