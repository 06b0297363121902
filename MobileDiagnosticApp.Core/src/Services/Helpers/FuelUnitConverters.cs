/*
 * Converts fuel volumes between liters and the user's display unit, reading IUserSettings on every
 * call: metric keeps liters, the Imperial selection uses factor 0.264172, and any other non-metric
 * selection uses 0.219969.
 */
using System;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Contracts;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public static class FuelUnitConverters
    {
        public static double ConvertLitersToDisplayDouble(double liters)
        {
            var userSettingsSvc = DependencyService.Get<IUserSettings>();

            var value = 0.0;
            if (!userSettingsSvc.IsMetric)
            {
                value = (userSettingsSvc.UnitsOfMeasureSelection == UnitsOfMeasure.Imperial)
                    ? (liters * 0.264172)
                    : (liters * 0.219969);
            }
            else
            {
                value = liters;
            }

            // Only this direction rounds: 10 L under Imperial gives 2.64172, which is shown as
            // 2.6.
            return Math.Round(value, 1);
        }

        public static double ConvertDisplayDoubleToLiters(double value)
        {
            var userSettingsSvc = DependencyService.Get<IUserSettings>();

            if (!userSettingsSvc.IsMetric)
            {
                // The inverse factors are applied without rounding, so 2.6 under Imperial gives
                // about 9.84 L, not the original 10.
                return (userSettingsSvc.UnitsOfMeasureSelection == UnitsOfMeasure.Imperial)
                    ? value * 3.78541178
                    : value * 4.54609;
            }
            else
            {
                return value;
            }
        }
    }
}
