/*
 * Builds app addresses for workflows, workflow groups, tokens and uploaded files from their
 * metadata, and navigates to them. The Get methods return absolute URLs made with ToAbsoluteUri.
 * The Run and Open methods pass relative paths to NavigateTo with forceLoad and replace both
 * false. OpenWorkflow picks its page through GetWorkflowUrl, which maps the edit step to a route.
 * Blob addresses all share one format string held by BlobProperty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Flurl.Util;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using Welrodex.App.Model;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Services
{
    public static class NavigationManagerExtensions
    {
        /// <summary>
        /// The '?' is always added, so a bare call on Url "abc" gives "/flow/abc?". With
        /// deploymentId "d1" and Testnet it gives "/flow/abc?DeploymentId=d1&amp;Kind=Testnet". The
        /// '&amp;' appears only when a deployment part comes before Kind. Values go in without URL
        /// encoding, and null metadata yields "/flow/?".
        /// </summary>
        public static string GetRunUrl(this NavigationManager navigationManager, WorkflowMetadata metadata, string deploymentId = null, BlockchainKind? kind = null)
        {
            var deploymentQuery = !string.IsNullOrWhiteSpace(deploymentId) ? "DeploymentId=" + deploymentId : string.Empty;
            var kindQuery = kind != null ? $"{(deploymentQuery.Length > 0 ? "&" : string.Empty)}Kind={kind}" : string.Empty;
            return navigationManager.ToAbsoluteUri($"/flow/{metadata?.Url}?{deploymentQuery}{kindQuery}").AbsoluteUri;
        }

        /// <summary>
        /// Null metadata is not rejected; the concatenation gives "/dapp/".
        /// </summary>
        public static string GetGroupUrl(this NavigationManager navigationManager, WorkflowGroupMetadata metadata)
        {
            return navigationManager.ToAbsoluteUri("/dapp/" + metadata?.Url).AbsoluteUri;
        }

        /// <summary>
        /// Uses the same query rules as the other overload, with the id placed as its own path
        /// segment in decimal. For example, id 42 gives "/flow/abc/42?Kind=Testnet".
        /// </summary>
        public static string GetRunUrl(this NavigationManager navigationManager, WorkflowMetadata metadata, BigInteger id, string deploymentId = null, BlockchainKind? kind = null)
        {
            var deploymentQuery = !string.IsNullOrWhiteSpace(deploymentId) ? "DeploymentId=" + deploymentId : string.Empty;
            var kindQuery = kind != null ? $"{(deploymentQuery.Length > 0 ? "&" : string.Empty)}Kind={kind}" : string.Empty;
            return navigationManager.ToAbsoluteUri($"/flow/{metadata?.Url}/{id}?{deploymentQuery}{kindQuery}").AbsoluteUri;
        }

        /// <summary>
        /// Unlike the URL builders, this dereferences metadata, so null throws
        /// NullReferenceException.
        /// </summary>
        public static void RunWorkflow(this NavigationManager navigationManager, WorkflowMetadata metadata)
        {
            navigationManager.NavigateTo($"flow/{metadata.Url}", false, false);
        }

        public static void RunWorkflowGroup(this NavigationManager navigationManager, WorkflowGroupMetadata metadata)
        {
            navigationManager.NavigateTo($"dapp/{metadata.Url}", false, false);
        }

        public static void OpenSummary(this NavigationManager navigationManager, WorkflowMetadata metadata, string action = null)
        {
            // A blank action is dropped completely. Otherwise "edit" becomes
            // "summary/abc?action=edit".
            action = string.IsNullOrWhiteSpace(action) ? null : "?action=" + action;
            navigationManager.NavigateTo($"summary/{metadata.Url}{action}", false, false);
        }

        public static void OpenWorkflow(this NavigationManager navigationManager, WorkflowMetadata metadata)
        {
            navigationManager.NavigateTo(GetWorkflowUrl(navigationManager, metadata), false, false);
        }

        /// <summary>
        /// Returns a relative route, or null for null metadata. BasicInformation and Compose share
        /// the details page, and any step not listed falls through to deploy.
        /// </summary>
        public static string GetWorkflowUrl(this NavigationManager navigationManager, WorkflowMetadata metadata)
        {
            if (metadata == null)
            {
                return null;
            }

            switch (metadata.EditStep)
            {
                case WorkflowEditStep.BasicInformation:
                case WorkflowEditStep.Compose:
                    return $"details/{metadata.Url}";
                case WorkflowEditStep.Design:
                    return $"edit/{metadata.Url}";
                case WorkflowEditStep.Audit:
                    return $"audit/{metadata.Url}";
                case WorkflowEditStep.Summary:
                    return $"summary/{metadata.Url}";
                case WorkflowEditStep.Publish:
                    return $"publish/{metadata.Url}";
                default:
                    return $"deploy/{metadata.Url}";
            }
        }

        public static void OpenWorkflowGroup(this NavigationManager navigationManager, WorkflowGroupMetadata metadata)
        {
            navigationManager.NavigateTo($"compose/{metadata.Url}", false, false);
        }

        public static void OpenToken(this NavigationManager navigationManager, TokenMetadata metadata)
        {
            navigationManager.NavigateTo($"token/{metadata.Id}", false, false);
        }

        /// <summary>
        /// Ignores the navigation manager and only delegates to the static overload.
        /// </summary>
        public static string GetBlobUrl(this NavigationManager navigationManager, string image)
        {
            return GetBlobUrl(image);
        }

        /// <summary>Where uploaded files are served; the host sets it from the "BlobUrl" setting, for BlobProperty.GetUrl too.</summary>
        public static string BlobUrlFormat { get => BlobProperty.UrlFormat; set => BlobProperty.UrlFormat = value; }

        /// <summary>
        /// The image is placed at {0} of the format, which is read on every call. A format of
        /// "files/{0}" with "a.png" gives "files/a.png".
        /// </summary>
        public static string GetBlobUrl(string image)
        {
            return string.Format(BlobUrlFormat, image);
        }

        /// <summary>
        /// Precedence is newParameters, then the target's own query, then the current page's query,
        /// because Flurl's Merge adds only keys not already present. For example, current
        /// "?a=1&amp;signMeta=x&amp;b=2", url "page?b=3" and ("c","4") give path "/page" with c=4,
        /// b=3 and a=1. signMeta is dropped only from the current query.
        /// </summary>
        public static void NavigateToPreserveQueryString(this NavigationManager navigationManager, string url, params (string key, string value)[] newParameters)
        {
            var addParameters = new Dictionary<string, string>();
            // instantiating Dictionary with method parameters    
            if (newParameters != null && newParameters.Any())
                foreach (var (key, value) in newParameters)
                    addParameters[key] = value;

            var queryString = navigationManager.ToAbsoluteUri(navigationManager.Uri).Query;
            var currentParameters = QueryHelpers.ParseQuery(queryString)
                .Where(x => x.Key != "signMeta")
                .ToDictionary(x => x.Key, x => x.Value.ToString());

            var targetUri = navigationManager.ToAbsoluteUri(url);
            var targetParameters = QueryHelpers.ParseQuery(targetUri.Query)
            .ToDictionary(x => x.Key, x => x.Value.ToString());

            addParameters.Merge(targetParameters);
            addParameters.Merge(currentParameters);

            // Only the target's path is kept, and its query is rebuilt with escaped values. Any
            // fragment in url is lost.
            var urlWithQuery = QueryHelpers.AddQueryString(targetUri.LocalPath, addParameters);

            navigationManager.NavigateTo(urlWithQuery, false, false);
        }
    }
}
