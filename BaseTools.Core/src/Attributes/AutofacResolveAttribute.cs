using System;

namespace BaseTools.Core.Attributes
{
    /// <summary>
    /// Marks a property that AutofacResolver.InjectProperties fills from the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutofacResolveAttribute : Attribute
    {
    }
}
