using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using syreren.Data;
using syreren.DTO.Mail;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Models;
using syreren.Repositories.CommonRepo.ActionCenterRepo;
using syreren.Repositories.CommonRepo.NotificationRepo;
using syreren.Repositories.LicenseRepo;
using syreren.Services.Mail;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;


public partial class DealRepo(
    AppDbContext dB,
    Lazy<HttpHelpers.HttpHelper.HttpHelper> lazyHttp,
    IMapper mapper,
    Lazy<IActionCenterRepo> lazyAction,
    Lazy<INotificationRepo> lazyNotification,
    LicenseCheckerRepo licenseChecker,
    Lazy<IMailSenderServices> mailSender
) : IDealRepo
{
}
