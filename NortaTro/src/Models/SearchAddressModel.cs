/*
 * Carries an address search request: client, search text and a debitor-only flag. It also carries
 * the result as a list of ReducedAddressModel, plus error text.
 */
using System.Collections.Generic;

namespace NortaTro.Models
{
    public class SearchAddressModel
    {
        public SearchAddressModel()
        {
            // Starts with an empty list, so results can be added without a null check.
            AddressList = new List<ReducedAddressModel>();
        }

        public int ClientId { get; set; }
        public string SearchString { get; set; }
        public string ErrorResult { get; set; }
        public bool OnlyDebitor { get; set; }

        public List <ReducedAddressModel> AddressList { get; set; }
    }
}
