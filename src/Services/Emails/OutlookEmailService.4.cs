using syreren.Enums;
using syreren.Models;
using syreren.Utils.Config;
using syreren.Utils.Emails;
using syreren.Utils.Emails.OutlookEmailSenderModel;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;
using System.Collections.Immutable;
using System.Dynamic;
using System.Linq.Expressions;
using System.Security.Cryptography;
using static syreren.Controllers.guide_item.GuideItemController;
using Constants = syreren.Utils.Config.Constants;

namespace syreren.Services.Emails
{
    public partial class OutlookEmailService : IEmailService
    {
    }
}
