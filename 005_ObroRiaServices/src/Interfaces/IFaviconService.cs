/*
 * Downloads favicons, says whether a URL has one and gives its file path, and supplies placeholder
 * colour (from a uuid) and text (from a name). It also matches items by query, and FaviconsChanged
 * is raised when favicons change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    public interface IFaviconService
    {
        event EventHandler<EventArgs> FaviconsChanged;

        Task<Result> DownloadFaviconsAsync();

        bool HasFaviconForUrl(string url);

        string GetFaviconFilePath(string url);

        string GetPlaceholderColourHex(string uuid);

        string GetPlaceholderText(string name);

        /// <summary>
        /// Each match is a tuple of name, image and url strings.
        /// </summary>
        List<(string name, string image, string url)> GetMatchingItems(string query);
    }
}
