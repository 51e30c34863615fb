/*
 * Platform contract with one method that takes a phone number to dial.
 */
namespace App2
{
    public interface IDialer
    {
        void Dial(string number);
    }
}
