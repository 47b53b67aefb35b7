/*
 * Common result fields shared by every response type. Both constructors start a response as HTTP
 * 200 with the current app version, and the errors setter folds a list of errors into
 * errorMessage.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CyraRel.Models
{
    public class BaseResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public string errorMessage { get; set; }
        public string app_version { get; set; }
        public string invoiceResponse { get; set; }
        /// <summary>
        /// Write-only. An existing non-empty errorMessage is kept; otherwise it takes the first
        /// error's message, or an empty string for an empty list. Example: errorMessage null and
        /// errors "a" and "b" gives "a".
        /// </summary>
        public List<Error> errors { set => this.errorMessage = String.IsNullOrEmpty(this.errorMessage) ? value.Count > 0 ? value[0]?.message : string.Empty : this.errorMessage; }
        public bool SyncRequired { get; set; }
        public bool InvalidInput { get; set; }

        [Obsolete("Dependência RalsaZo.OmegaNF")]
        public string OmegaNFResponse { get; set; }
        public HttpStatusCode HttpStatusCode { get; set; }

        public BaseResponse()
        {
            HttpStatusCode = HttpStatusCode.OK;
            this.app_version = UtilsDesktop.GetAppVersion(false);
        }

        public BaseResponse(bool success, string message)
        {
            HttpStatusCode = HttpStatusCode.OK;
            this.app_version = UtilsDesktop.GetAppVersion(false);
            this.success = success;
            this.message = message;
        }

        public class Error
        {
            public string message { get; set; }
            public Error()
            {
            }
        }
    }
}
