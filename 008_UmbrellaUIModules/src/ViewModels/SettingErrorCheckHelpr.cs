/*
 * Collects validation errors from an object's public properties by reflection. Each property value
 * that implements ISettingErrorCheck contributes its GetErrors results, and null or
 * non-implementing values drop out at OfType.
 */
using System.Linq;
using System.Collections.Generic;

namespace UmbrellaUIModules.ViewModels
{
    public static class SettingErrorCheckHelpr
    {
         public static IEnumerable<(SettingErrorErrorType ErrorType, string SettingName, string CurrentValue, string ErrorMessage)>
             GetChildErrorTypes<T>(this T self)
         {
             // ToList runs the reflection and GetErrors calls at once, so later property changes
             // do not alter the returned list.
             return  self.GetType().GetProperties()
                         .Select(p => p.GetValue(self))
                         .OfType<ISettingErrorCheck>()
                         .SelectMany(p => p.GetErrors())
                         .ToList();
         }
    }
}
