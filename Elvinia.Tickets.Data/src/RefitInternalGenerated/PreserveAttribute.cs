/*
 * Declares an internal sealed attribute that can be placed on classes, constructors, delegates,
 * enums, events, fields, interfaces, methods, properties and structs. It carries two public
 * boolean fields and has no behaviour of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable CheckNamespace

namespace Elvinia.Tickets.Data.RefitInternalGenerated
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Struct)]
    sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
