/*
 * Supplies the fixed option lists for the appointment and order filter and sort pickers as Id/Name
 * pairs. Each factory method builds a new ObservableCollection on every call, so a caller can
 * change its copy without affecting anyone else. For the fixed lists, callers must match on Id,
 * not on list position: the order-state list jumps from 5 to 7, and some lists start at 0 while
 * others start at 1. The recently-used-items list is the only one that depends on state, because
 * it adds an entry only for each license flag that converts to true.
 */
using System;
using System.Text;
using System.Collections.ObjectModel;
using NortaTro.Converters;
using NortaTro.Enums;

namespace NortaTro.Models
{
    public class FilterItem
    {
        public int Id { get; set; }
        public string Name { get; set; }


        /// <summary>
        /// One converter instance shared by all calls; it turns the App license strings into the
        /// booleans that decide which recently-used entries appear.
        /// </summary>
        protected static readonly StringToBoolConverter String2boolConverter = new StringToBoolConverter();

        public static ObservableCollection<FilterItem> InitializeAppointmentFilterCollection()
        {
            // Ids run 1 to 4 here, while the appointment sort list below runs 0 to 5.
            ObservableCollection<FilterItem> filterCollection = new ObservableCollection<FilterItem>
                                                                                        {
                                                                                            new FilterItem { Id = 1, Name = "heute" },
                                                                                            new FilterItem { Id = 2, Name = "bis heute" },
                                                                                            new FilterItem { Id = 3, Name = "zukünftig" },
                                                                                            new FilterItem { Id = 4, Name = "alle" }
                                                                                        };
            return filterCollection;
        }


        public static ObservableCollection<FilterItem> InitializeAppointmentSortCollection()
        {
            ObservableCollection<FilterItem> filterCollection = new ObservableCollection<FilterItem>
                                                                                        {
                                                                                            new FilterItem { Id = 0, Name = "Betreff A-Z" },
                                                                                            new FilterItem { Id = 1, Name = "Betreff Z-A" },
                                                                                            new FilterItem { Id = 2, Name = "Datum aufst." },
                                                                                            new FilterItem { Id = 3, Name = "Datum abst." },
                                                                                            new FilterItem { Id = 4, Name = "Auftrag A-Z" },
                                                                                            new FilterItem { Id = 5, Name = "Auftrag Z-A" }
                                                                                        };
            return filterCollection;
        }


        public static ObservableCollection<FilterItem> InitializeOrderStateFilterCollection()
        {
            // No entry has Id 6, so Id and index differ for the last item: "intern" is at index 5
            // but has Id 7.
            ObservableCollection<FilterItem> filterCollection = new ObservableCollection<FilterItem>
                                                                                        {
                                                                                            new FilterItem { Id = 1, Name = "alle" },
                                                                                            new FilterItem { Id = 2, Name = "Favoriten" },
                                                                                            new FilterItem { Id = 3, Name = "zuletzt verw." },
                                                                                            new FilterItem { Id = 4, Name = "offen* (ohne Buchungen)" },
                                                                                            new FilterItem { Id = 5, Name = "offen" },
                                                                                            new FilterItem { Id = 7, Name = "intern" }
                                                                                        };
            return filterCollection;
        }


        public static ObservableCollection<FilterItem> InitializeOrderSubFilterCollection()
        {
            ObservableCollection<FilterItem> filterCollection = new ObservableCollection<FilterItem>
                                                                                        {
                                                                                            new FilterItem { Id = 0, Name = "alle" },
                                                                                            new FilterItem { Id = 1, Name = "Aufträge" },
                                                                                            new FilterItem { Id = 2, Name = "Service" },
                                                                                            new FilterItem { Id = 3, Name = "Produktion" }
                                                                                        };
            return filterCollection;
        }

        public static ObservableCollection<FilterItem> InitializeOrderSortCollection()
        {
            ObservableCollection<FilterItem> filterCollection =
                new ObservableCollection<FilterItem>
                    {
                        new FilterItem { Id = 0, Name = "Name A-Z" },
                        new FilterItem { Id = 1, Name = "Name Z-A" },
                        new FilterItem { Id = 2, Name = "älteste zuerst" },
                        new FilterItem { Id = 3, Name = "neueste zuerst" },
                        new FilterItem { Id = 4, Name = "Auftragsnr. aufst." },
                        new FilterItem { Id = 5, Name = "Auftragsnr. abst." }
                    };
            return filterCollection;
        }

        public static ObservableCollection<FilterItem> InitializeRecentlyUsedItemsTypeFilterCollection()
        {
            // Entry ids other than "Alle" come from RecentlyUsedItemType cast to int, so they
            // match the stored item types, not the order of the list.
            ObservableCollection<FilterItem> filterCollection = new ObservableCollection<FilterItem>();


            // "Alle" always goes in first with Id 0, and the license checks below may remove it
            // again.
            filterCollection.Add(new FilterItem { Id = 0, Name = "Alle" });

            // Buchungen
            if ((bool)String2boolConverter.Convert(App.LicenseWage, null, null, null))
            {
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.Wage, Name = "Buchungen" });
            }

            // Dokumentationen
            if ((bool)String2boolConverter.Convert(App.LicenseDocumentation, null, null, null))
            {
                // One license adds two entries, so enabling only documentation gives three items
                // and keeps "Alle".
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.Documentation, Name = "Dokumentationen" });
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.DocuFile, Name = "Dateien" });
            }

            

            // Lieferscheine
            if ((bool)String2boolConverter.Convert(App.LicenseDeliveryNote, null, null, null))
            {
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.DeliveryNote, Name = "Lieferscheine" });
            }

            // Regieberichte
            if ((bool)String2boolConverter.Convert(App.LicenseProofOfPerformance, null, null, null))
            {
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.ProofOfPerformance, Name = "Regieberichte" });
            }

            // Termine
            if ((bool)String2boolConverter.Convert(App.LicenseAppointments, null, null, null))
            {
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.Appointment, Name = "Termine" });
            }
            
            // Auftragsabschnitte
            if ((bool)String2boolConverter.Convert(App.LicenseOrderPartialGroups, null, null, null))
            {
                filterCollection.Add(new FilterItem { Id = (int)RecentlyUsedItemType.OrderPartialGroup, Name = "Abschnitte" });
            }

            // If exactly one entry was added, "Alle" would be the same as that entry, so it is
            // removed. For example, with only the wage license the list is [Alle, Buchungen];
            // Count is 2, so the list becomes [Buchungen]. With no license, [Alle] has Count 1 and
            // stays as it is.
            if (filterCollection.Count == 2)
            {
                filterCollection.RemoveAt(0);
            }

            return filterCollection;
        }
    }
}
