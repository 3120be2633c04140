using System.Collections.Generic;
using CydaRel.Tracker.Core.ViewComponent.Models;

namespace CydaRel.Tracker.Core.ServerComponent.Models
{
    /// <summary>A good e-mail and password: a token for the company choice, and the user's companies.</summary>
    public class LoginResponseModel
    {
        public string Token { get; set; }
        public List<CompanyUiEntity> Companies { get; set; } = new List<CompanyUiEntity>();
    }
}
