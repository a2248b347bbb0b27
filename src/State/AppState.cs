/*
 * Holds the admin UI's current selection (repository, site, page) and session details as plain
 * serializable strings and values. The Site and Page objects are excluded from serialization and
 * rebuilt on demand from the CurrentSite and CurrentPage names. Setting either object writes its
 * FullName back to the matching string, and Page needs Site to resolve first.
 */
using Elvavex.Sites;
using System;
using System.Runtime.Serialization;
using Elvavex.BlazorAdmin.Models;
using Elvavex.Web.Models;
using Elvavex.Web.Models.Mvc;
using System.Xml.Serialization;
using System.Text.Json.Serialization;
using Elvavex.Helpers;

namespace Elvavex.BlazorAdmin.State;

[Serializable]
public class AppState
{
    public string CurrentRepository
    {
        get;
        set;
    }
    public string CurrentSite
    {
        get;
        set;
    }
    public string CurrentPage
    {
        get;
        set;
    }
    public string Location { get; set; } = "/";
    public string LoggedUserName { get; set; }
    public string LoggedUserFullName { get; set; }
    public DevHeadNavItems HeadNavItems { get; set; } = new DevHeadNavItems();
    public ValueDictionary<string, string> GlobalOptions { get; set; } = null!;

    [IgnoreDataMember]
    [XmlIgnore]
    [JsonIgnore]
    public Site Site
    {
        get
        {
            // Rebuilds only when nothing is cached and a name is stored, so an empty CurrentSite
            // makes this return null.
            if (_site == null && !string.IsNullOrEmpty(CurrentSite))
                _site = new Site(CurrentSite).AsActual(false);
            return _site;
        }
        set
        {
            _site = value;
            // Keeps the serialized name in step with the object; assigning null also clears
            // CurrentSite.
            CurrentSite = _site?.FullName;
        }
    }
    private Site _site = null;

    [IgnoreDataMember]
    [XmlIgnore]
    [JsonIgnore]
    public Page Page
    {
        get
        {
            // Page resolution goes through the Site getter, so with no resolvable site this
            // returns null even when CurrentPage is set.
            if (_page == null && Site != null && !string.IsNullOrEmpty(CurrentPage))
                _page = new Page(Site, CurrentPage).AsActual(false);
            return _page;
        }
        set
        {
            _page = value;
            // Assigning null clears CurrentPage, so the getter stays null until a page name is
            // stored again.
            CurrentPage = _page?.FullName;
        }
    }

    private Page _page = null;
}
