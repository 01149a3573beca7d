/*
 * Picks a row template for staff items in a picker. StaffModel items get either TeamLeaderTemplate
 * or MemberTemplate, both assigned from outside before selection runs.
 */
using NortaTro.Models;
using Xamarin.Forms;

namespace NortaTro.Helpers
{
    public class TeamPickerTemplateSelector : DataTemplateSelector
    {
        private DataTemplate memberTemplate;
        private DataTemplate teamLeaderTemplate;

        public DataTemplate MemberTemplate
        {
            get { return memberTemplate; }
            set { memberTemplate = value; }
        }

        public DataTemplate TeamLeaderTemplate
        {
            get { return teamLeaderTemplate; }
            set { teamLeaderTemplate = value; }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var member = item as StaffModel;

            if (member == null)
            {
                // Items that are not StaffModel, including null, get no template.
                return null;
            }

            var flagTeamLeader = false;
            // Only a GarrilixId of 0 selects the team leader template. Every other id uses the
            // member template.
            if (member.GarrilixId == 0) flagTeamLeader = true;

            // If the chosen template property was never assigned, this returns null.
            return flagTeamLeader ? TeamLeaderTemplate : MemberTemplate;
        }
    }
}
