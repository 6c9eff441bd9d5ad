using System;
using System.Globalization;
using System.Windows.Controls;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Extended event argument information for the validation rule.
    /// It carries the value to validate, its culture and the validation result.
    /// </summary>
    public class ValidationRuleCallbackArgs : EventArgs
    {
        /// <summary>
        /// Value and culture are fixed at construction; only Result is meant to be written by the
        /// handler.
        /// </summary>
        public ValidationRuleCallbackArgs(object value, CultureInfo cultureInfo)
        {
            Value = value;
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; private set; }
        public object Value { get; private set; }
        
        /// <summary>
        /// Validation result set by the handler of the event
        /// </summary>
        public ValidationResult Result { get; set; }
    }

    /// <summary>
    /// Custom validation rule that can be set through an event.
    /// </summary>
    public class CallbackValidationRule : ValidationRule
    {
        /// <summary>
        /// The event that will be called for each Validate
        /// </summary>
        public event EventHandler<ValidationRuleCallbackArgs> ValidationCallback;

        /// <summary>
        /// Validates the value through the callback; without a callback the value is valid
        /// </summary>
        /// <param name="value">validation value</param>
        /// <param name="cultureInfo">culture information</param>
        /// <returns>validation result with status and the exact error message</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // With no handler attached every value passes, so the rule can sit in markup before
            // any screen code subscribes.
            if (ValidationCallback != null)
            {
                // A fresh args object per call, so a Result from an earlier validation never leaks
                // into this one.
                ValidationRuleCallbackArgs args = new ValidationRuleCallbackArgs(value, cultureInfo);
                ValidationCallback(this, args);
                // Whatever the handler left in Result is returned as is; a handler that sets
                // nothing yields null rather than a valid result.
                return args.Result;
            }
            else
            {
                return ValidationResult.ValidResult;
            }
        }
    }
}
