/*
 * Contract for dialogs: a plain alert, an accept/cancel alert returning a bool, and an action
 * sheet with extra buttons returning a string.
 */
using System.Threading.Tasks;

namespace CalleRo.PCL.ViewModels
{
    public interface IMessage
    {
        Task DisplayAlert(string title, string message, string cancel);

        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
    }
}
