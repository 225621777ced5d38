/*
 * Carries the add-on that an update should either add to the project or move to a new version.
 */
using Evergine.Project.Models;

namespace Evergine.Project.Updates.Intents
{
    public class AddOrUpdateEvergineAddOnIntent : UpdateIntent
    {
        public AddOrUpdateEvergineAddOnIntent(EvergineAddOn addOn)
        {
            this.AddOn = addOn;
        }

        public EvergineAddOn AddOn { get; }
    }
}
