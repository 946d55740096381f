/*
 * WPF validation rule that passes any value with a non-empty string form and otherwise fails with
 * a fixed Base64-encoded message.
 */
using System.Globalization;
using System.Windows.Controls;
using Finkit.ManicTime.Client;

// ReSharper disable once CheckNamespace
namespace ClientPlugins.Timelines.GoogleCalendar;

public class RequiredValidationRule : ValidationRule
{
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var validationResult = new ValidationResult(true, null);

        // Replacing null with an empty string sends null into the empty-text failure below instead
        // of a null ToString call; whitespace-only text still passes.
        object notNullValue = value ?? string.Empty;

        if (notNullValue.ToString().Length == 0)
            validationResult = new ValidationResult(false, Base64.Decode("UGxlYXNlIHNlbGVjdCBhdCBsZWFzdCBvbmUgZ29vZ2xlIGNhbGVuZGFyLg=="));

        return validationResult;
    }
}
