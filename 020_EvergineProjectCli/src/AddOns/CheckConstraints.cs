/*
 * Blocks changes to core add-ons, which the add-on service identifies. Callers run the check
 * before modifying the project, and the exception aborts the operation.
 */
#pragma warning disable CA1062 // Validate arguments of public methods

namespace Evergine.Project.Cli.AddOns
{
    internal class CheckConstraints
    {
        private readonly EvergineAddOnsService packageService;

        public CheckConstraints(EvergineAddOnsService packageService)
        {
            this.packageService = packageService;
        }

        public void CheckCoreAddOn(string addOn)
        {
            if (this.packageService.IsCoreAddOn(addOn))
            {
                // The exception is thrown before anything is loaded or saved, so the project stays
                // unchanged.
                throw new InvalidOperationException(addOn + " is a core add-on and can't be modified");
            }
        }
    }
}
