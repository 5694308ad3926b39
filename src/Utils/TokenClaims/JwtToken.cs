using syreren.Configurations;
using syreren.Models;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;

namespace syreren.Utils.TokenClaims
{
    /// <summary>
    /// Represents a JWT token utility.
    /// </summary>
    public class JwtToken : IJwtToken
    {
        #region Fields

        /// <summary>
        /// Reads the current request's user claims and builds signed tokens. The claim names
        /// written in GenerateToken must match the names read by the Extract methods.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IConfiguration _config;
        private readonly DatabaseContext _context;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JwtToken"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        /// <param name="config">The configuration object.</param>
        /// <param name="context">The database context.</param>
        public JwtToken(IHttpContextAccessor httpContextAccessor,IConfiguration config,DatabaseContext context)
        {
            _httpContextAccessor = httpContextAccessor;
            _config = config;
            _context = context;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Extracts the user ID from the JWT token claims.
        /// </summary>
        /// <returns>The user ID.</returns>
        public Guid ExtractUserId()
        {
            // HttpContext is dereferenced without a check, so these methods expect to run inside a
            // request.
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
            var idClaim = claimsIdentity?.FindFirst(ClaimTypes.NameIdentifier);
            if (idClaim != null && Guid.TryParse(idClaim.Value, out Guid id))
            {
                return id;
            }

            // Returns Guid.Empty when the claim is missing or not a Guid, so callers must treat
            // Guid.Empty as "no user".
            return new Guid();
        }

        /// <summary>
        /// Extracts the timezone from the JWT token claims.
        /// </summary>
        /// <returns>The timezone.</returns>
        public string? ExtractTimezone()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
            if (claimsIdentity == null)
            {
                return null;
            }

            // Reads the value written at token issue time, so a settings change only shows up
            // after a new token is issued.
            var timezone = claimsIdentity.Claims
                .Where(c => c.Type == "Timezone")
                .Select(x => x.Value)
                .FirstOrDefault();
            return timezone;
        }

        /// <summary>
        /// Extracts the date format from the JWT token claims.
        /// </summary>
        /// <returns>The date format.</returns>
        public string? ExtractDateFormat()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
            if (claimsIdentity == null)
            {
                return null;
            }

            var dateFormat = claimsIdentity.Claims
                .Where(c => c.Type == "DateFormat")
                .Select(x => x.Value)
                .FirstOrDefault();
            return dateFormat;
        }

        /// <summary>
        /// Extracts the time format from the JWT token claims.
        /// </summary>
        /// <returns>The time format.</returns>
        public string? ExtractTimeFormat()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
            if (claimsIdentity == null)
            {
                return null;
            }

            var timeFormat = claimsIdentity.Claims
                .Where(c => c.Type == "TimeFormat")
                .Select(x => x.Value)
                .FirstOrDefault();
            return timeFormat;
        }

        /// <summary>
        /// Extracts the currency from the JWT token claims.
        /// </summary>
        /// <returns>The currency.</returns>
        public string? ExtractCurrency()
        {
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
            if (claimsIdentity == null)
            {
                return null;
            }

            var currency = claimsIdentity.Claims
                .Where(c => c.Type == "Currency")
                .Select(x => x.Value)
                .FirstOrDefault();
            return currency;
        }

        /// <summary>
        /// Extracts the user settings from the JWT token claims.
        /// </summary>
        /// <returns>The user settings.</returns>
        public async Task<User?>ExtractUserSettings()
        {
            // Unlike the claim readers, this loads the user's current settings from the database.
            // It returns null when the id claim is absent or no user matches.
            Guid Id;
            var claimsIdentity = _httpContextAccessor.HttpContext.User.Identity as ClaimsIdentity;
            var idClaim = claimsIdentity?.FindFirst(ClaimTypes.NameIdentifier);
            if (idClaim != null && Guid.TryParse(idClaim.Value, out Id))
            {
                var user = await _context.Users.Include(u => u.Setting).Where(u=>u.Id==Id).FirstOrDefaultAsync();
                return user;
            }

            return null;
        }

        /// <summary>
        /// Generates a JWT token for the specified user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>The generated token.</returns>
        public string GenerateToken(User user)
        {
            // The signing key is the UTF-8 bytes of the configured string. Changing it invalidates
            // every token already issued.
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["JwtToken:Key"]));
            var signingCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            // Each preference claim falls back to a fixed default when the user has no setting or
            // the value is null. Every token therefore carries all four claims.
            Claim[] claim =
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.Name),
                new Claim("Timezone", (user.Setting != null&&user.Setting.TimeZone!=null) ? user.Setting.TimeZone.ToString() : "America/Detroit"),
                new Claim("TimeFormat",(user.Setting != null&&user.Setting.TimeFormat!=null)? user.Setting.TimeFormat?.ToString() : "HH:mm:ss"),
                new Claim("DateFormat", (user.Setting != null&&user.Setting.DateFormat!=null)?user.Setting.DateFormat?.ToString(): "dd MMMM, yyyy"),
                new Claim("Currency", (user.Setting != null&&user.Setting.Currency!=null) ?user.Setting.Currency?.ToString() : "USD")
            };

            var tokenDescriptor = new JwtSecurityToken(
                issuer: _config["JwtToken:Issuer"],
                audience: _config["JwtToken:Audience"],
                claims: claim,
                expires: DateTime.Now.AddDays(7),
                signingCredentials: signingCredentials
            );

            //Token-generated from JwtSecurityTokenHandler
            var tokenHandler = new JwtSecurityTokenHandler();
            return tokenHandler.WriteToken(tokenDescriptor);
        }

        /// <summary>
        /// Generates a JWT token for adding a user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>The generated token.</returns>
        public string GenerateAddUserToken(User user)
        {
            var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(_config["JwtToken:Key"]));
            var signingCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
            Claim[] claim =
            {
                new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()),
                new Claim(ClaimTypes.Name, user.Name),
                new Claim(ClaimTypes.Email, user.Email)
            };
            
            // The add-user token carries only id, name and email, with no preference claims, so
            // the Extract methods return null for it.
            var tokenDescriptor = new SecurityTokenDescriptor
            {
                Issuer = _config["JwtToken:Issuer"],
                Audience = _config["JwtToken:Audience"],
                Subject = new ClaimsIdentity(claim),
                Expires = DateTime.Now.AddHours(24),
                SigningCredentials = signingCredentials
            };

            //Token-generated from JwtSecurityTokenHandler
            var tokenHandler = new JwtSecurityTokenHandler();
            var token = tokenHandler.CreateToken(tokenDescriptor);
            return tokenHandler.WriteToken(token);
        }
        #endregion Public Methods
    }
}
