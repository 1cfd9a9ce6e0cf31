/*
 * Contract for objects that expose a DialogMessage through a read-only property.
 */
using IxdaLia.Pure.Contracts;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;


namespace IxdaLia.Wpf.Core.Interactions
{
    public interface IDialogMessage
    {
        DialogMessage DialogMessage { get; }
    }


}
