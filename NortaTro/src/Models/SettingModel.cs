/*
 * Holds app settings: client id and secret, an access token with its expiry time, the default
 * order, user and password, the base URL, a first-sync flag, team and profile ids, the last server
 * staff id and a selected date.
 */
using NortaTro.Data.Entities;
using System;

namespace NortaTro.Models
{
    public class SettingModel
    {
        public int Id { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string AccessToken { get; set; }
        public DateTime? ExpiresIn { get; set; }
        public int DefaultOrderId { get; set; }
        public string DefaultUser { get; set; }
        public string DefaultPassword { get; set; }
        public string BaseUrl { get; set; }
        public bool FirstSync { get; set; }
        public int TeamId { get; set; }
        public int ProfileId { get; set; }
        public int LastGarrilixStaffId { get; set; }
        public DateTime? SelectedDate { get; set; }

    }
}
