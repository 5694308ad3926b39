/*
 * Produces the HTML body of a one-time-password verification email as one fixed string. The markup
 * styles itself through an embedded style block plus inline style attributes. It loads its logo,
 * illustration and social icons from absolute image URLs, and lays out a heading, a greeting, a
 * short security note, the code and a contact footer. Nothing in the method branches or varies, so
 * every call returns the same text. The markers [[username]] and [[otpcode]] stay in that text as
 * literal characters, so the name and the code appear only if something replaces those markers
 * after this method returns.
 */
using Microsoft.Extensions.Configuration;

namespace syreren.Utils.Templates.EmailTemplates
{
    /// <summary>
    /// Represents the TwoFactorOtp email template.
    /// </summary>
    public static class TwoFactorOtp
    {
        #region Public Methods

        /// <summary>
        /// Generates the TwoFactorOtp email template.
        /// </summary>
        /// <param name="config">The configuration object.</param>
        /// <returns>The generated email template.</returns>
        public static string EmailTemplate(IConfiguration config)
        {
            // The $@ prefix makes this an interpolated verbatim string. The @ lets it span many
            // lines and keeps every space and line break. The $ turns each single brace into
            // interpolation syntax, which is why every CSS brace is written doubled. There are no
            // {expression} holes anywhere, so {{ and }} each emit one brace, and ".code {{" comes
            // out as ".code {". A lone brace added while editing the CSS would fail to compile or
            // be read as a hole. A double quote would end a verbatim literal unless it were
            // doubled, so the HTML attributes use single quotes instead.
            var emailTemplate = $@"<!DOCTYPE html>
<html>
  <head>
    <title>Email Template</title>
    <style>
      @import url('https://v1.fontapi.ir/css/SFProDisplay');
      * {{
        font-family: 'SF Pro Display', sans-serif;
      }}
      :root {{
        --primary: #5972f2;
      }}
      body {{
        font: normal  normal normal 16px/16px Inter;

                margin: 0;
                padding: 0;
                background-color: #f1f1f1;
                background: white;
              }}

              .container {{
                max-width: 500px;
                padding: 20px;
              }}
              .container-second {{
                max-width: 500px;
                margin: 0 auto;
                padding: 0px 20px;
              }}

              .card {{
                border-radius: 25px;
                background-color: white;
                padding: 40px;
                padding-bottom: 10px;
                text-align: center;
                border: 1px solid #7b97f5;
              }}

              .card img {{
                width: 100px;
              }}

              .heading {{
                font-size: 28px;
                font-weight: bold;
                margin-top: 15px;
                margin-bottom: 5px;
                background: #1f698e;
                width: 100%;
                padding: 20px 0px 20px 0px;
                justify-content: center;
                color: white;
                border-radius: 6px;
                font-family: SF Pro Display;
                font-weight: 600;
              }}

.code {{
        color: #5972f2;
        text-align: center;
        letter-spacing: 1rem;
        font-family: SF Pro Display;
        font-size: 32px;
        font-style: normal;
        font-weight: 400;
        line-height: 24px;
      }}

              .card-image {{
                margin-top: 20px;
              }}
              .card-heading {{
                font-size: 20px;
                justify-content: left;
                align-self: flex-start;

                color: #14121e;
                font-family: SF Pro Display;
                font-size: 20px;
                font-style: normal;
                font-weight: 600;
                line-height: normal;
              }}
              .btn {{
                display: flex;
                max-width: 500px;
                margin-top: 0;
                margin-left: auto;
                margin-right: auto;
                padding: 15px;
              }}
              .btn a {{
                padding: 15px;
                background: #1f698e;
                color: #f1f1f1;
                border: none;
                outline: none;
                border-radius: 6px;
                font-size: 16px;
                font-weight: 600;
                text-decoration:none;
              }}
              .line {{
                max-width: 500px;
                margin-top: 24px;
                margin-left: auto;
                margin-right: auto;
                border-bottom: 1px solid #e3ecf1;
              }}
              .social {{
                max-width: 500px;
                margin-top: 10px;
                margin-left: auto;
                margin-right: auto;
                display: flex;
                gap: 24px;
              }}
              .social a {{
                padding: 3px;
                text-decoration: none;
              }}
            </style>
          </head>
          <body>
            <center>
                <div class='container' style='flex-direction: column;'>
                  <center style='margin-bottom: 12px !important;'>
                     <img src='https://assets.example/Mail/logo-blue-black.png' width='150' height='40' alt='Logo' class='logo' />
                  </center>
 <center>
                  <h1 class='heading' style='margin: auto !important;'>
                   Verify OTP
                  </h1>
</center>
                  <center style='margin-top: 50px;'>
                    <img width='318' height='236.979' src='https://assets.example/Mail/reset-password-illustration.png' />
                  </center>
                  
                </div>
            </center>

            <div class='container-second'>
<h1 class='card-heading'>Hey [[username]],</h1>
              <p style='font-size: 16px; margin-top: -24px; line-height: 24px'>

               To ensure the security of your account, we have generated a One-Time
      Password (OTP) for you
                <span style='font-weight: 600'>EzPRMS.</span> <br />
               
              </p>
            </div>
            <div class='btn'>
              <p class='code'>[[otpcode]]</p>
            </div>
            <div class='line'></div>
            <div class='container-second'>
              <p style='font-size: 14px; margin-top: 10px; line-height: 24px'>
                Get in touch with us at support@product.example or +1 555 555 5555. <br />To
                find out more, please visit
                <span style='font-weight: 600'>www.product.example</span>
              </p>
            </div>
            <div class='social'>
              <a href='#' class='social-icon' style='margin-right: 28px !important;'>
                <img width='20' height='20' src='https://assets.example/Mail/linkedin.png'>
              </a>
              <a href='#' class='social-icon' style='margin-right: 28px !important;'>
                <img width='20' height='20' src='https://assets.example/Mail/facebook.png'>
              </a>
              <a href='#' class='social-icon' style='margin-right: 28px !important;'>
               <img width='20' height='20' src='https://assets.example/Mail/instagram.png'>
              </a>
              <a href='#' class='social-icon' style='margin-right: 28px !important;'>
                <img width='20' height='20' src='https://assets.example/Mail/twitter.png'>
              </a>
            </div>
          </body>
        </html>
        
";

            // The caller gets the string exactly as written, including the uneven indentation, the
            // blank lines and the spaces after the closing html tag, because a verbatim literal
            // keeps every character up to its closing quote. The code marker sits in a paragraph
            // with class code inside the div with class btn, and that paragraph's 1rem
            // letter-spacing spreads apart each character of whatever replaces it. The greeting
            // marker sits in the h1 with class card-heading. A replacement has to match the
            // double-bracket spelling exactly, or the marker shows through unchanged.
            return emailTemplate;
        }

        #endregion Public Methods
    }
}
