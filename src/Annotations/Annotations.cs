/*
 * Marker attributes for code-analysis tools; they run no logic and only store their constructor
 * arguments in read-only properties. PropertyChangedInvoker in LikeInputControl carries
 * NotifyPropertyChangedInvocator.
 */
using System;

namespace CladrBrowser.Annotations
{
    /// <summary>
    /// Marks a target whose value may be null, while NotNull below marks one that must not be.
    /// AllowMultiple false permits at most one per target.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// FormatParameterName holds the name of the parameter that carries the format string.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName) { this.FormatParameterName = formatParameterName; }
        public string FormatParameterName { get; private set; }
    }

    [AttributeUsageAttribute(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// The parameterless constructor leaves ParameterName null.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }
        public NotifyPropertyChangedInvocatorAttribute(string parameterName) { this.ParameterName = parameterName; }
        public string ParameterName { get; private set; }
    }

    /// <summary>
    /// AllowMultiple true lets one method carry several contracts. The single-argument constructor
    /// passes false for forceFullStates.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class ContractAnnotationAttribute : Attribute
    {
        public ContractAnnotationAttribute([NotNull] string contract) : this(contract, false) { }
        public ContractAnnotationAttribute([NotNull] string contract, bool forceFullStates) { this.Contract = contract; this.ForceFullStates = forceFullStates; }
        public string Contract { get; private set; }
        public bool ForceFullStates { get; private set; }
    }

    [AttributeUsageAttribute(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless constructor means localization is required.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }
        public LocalizationRequiredAttribute(bool required) { this.Required = required; }
        public bool Required { get; private set; }
    }

    [AttributeUsageAttribute(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = true)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
    }

    /// <summary>
    /// Applied to itself with typeof(Attribute), so classes it marks are expected to derive from
    /// Attribute.
    /// </summary>
    [BaseTypeRequiredAttribute(typeof(Attribute))]
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute([NotNull] Type baseType) { this.BaseType = baseType; }
        [NotNull]
        public Type BaseType { get; private set; }
    }
}
