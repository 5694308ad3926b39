using syreren.Models;
using syreren.Utils.Config;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using System.Collections.Immutable;
using System.Dynamic;
using System.Linq.Expressions;
using System.Security.Cryptography;

namespace syreren.Services.Emails
{
    public partial class OutlookEmailService : IEmailService
    {
    }
}
