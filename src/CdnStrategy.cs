/*
 * Keeps a table of CDN URLs with a state for each, picks one as the current CDN, and saves the
 * table as JSON in PlayerPrefs so the choice survives restarts. SetCdn merges a URL list with the
 * saved states and may restore the last used URL. GetCdn returns the current URL or chooses one,
 * either at random or by searching states in enum order. SwitchCdn marks the current URL
 * OutOfService and searches again. All state is static and shared.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

/// <summary>
/// The numeric values matter: _RoundFind searches by casting 0, 1 and 2 in that order, so
/// reordering members changes which URL gets chosen.
/// </summary>
public enum CdnState : int
{
    Deserted = 0, //弃用
    Available = 1, //正常
    OutOfService = 2, //不在线
    InUse = 3, //使用中
}

public class CdnStrategy
{
    private const string CDN_SERIALIZED_KEY = "CdnInfo";
    
    private static Dictionary<string, CdnState> _cdnTable = new Dictionary<string, CdnState>();
    private static System.Random _random = new System.Random();
    private static string _currentCdn  = null;
    
    #region API
    /// <summary>
    /// States remembered from earlier runs override the default Available for the URLs given, and a
    /// URL stored InUse, the one the last run used, is the current one again. URLs added in earlier
    /// calls but not present in cdnUrls stay in the table.
    /// </summary>
    public static void SetCdn(string[] cdnUrls)
    {
        // Null when nothing was saved or every saved entry was OutOfService; then each given URL
        // starts Available.
        Dictionary<string, CdnState> localCdnTable = _LoadFromLocal();

        //数据来自后台，每个url都是可用的
        //数据来自本地
        for(int i=0; i<cdnUrls.Length; ++i)
        {
            string url = cdnUrls[i];
            CdnState state = CdnState.Available;
            if(localCdnTable != null && localCdnTable.ContainsKey(url))
            {
                state = localCdnTable[url];
            }
            // If several saved URLs are InUse, the last one in cdnUrls becomes current. If none
            // is, _currentCdn keeps whatever it held before.
            if(state == CdnState.InUse)
            {
                _currentCdn = url;
            }

            if(!_cdnTable.ContainsKey(url))
            {
                _cdnTable.Add(url, state);
            }
            else
            {
                _cdnTable[url] = state;
            }
        }
        _Save();
    }
    public static string GetCdn(bool forceDoRandom = false)
    {
        if(_currentCdn != null)
        {
            return _currentCdn;
        }

        if(forceDoRandom)
        {
            _currentCdn = _RandomCdn();
        }
        else
        {
            _RoundFind();
        }
        return _currentCdn;
    }
    public static string SwitchCdn()
    {
        if(_currentCdn == null)
        {
            return string.Empty;
        }
        
        // Marking before the search keeps this URL out of the Deserted and Available rounds. It
        // can still be chosen in the OutOfService round if no other URL matches first.
        _cdnTable[_currentCdn] = CdnState.OutOfService;
        _RoundFind();
        _Save();
        Debug.Log("switch cdn: " + _currentCdn);
        return _currentCdn;
    }
    #endregion

    // 从可用的轮询  
    private static void _RoundFind()
    {
        // CdnState has four names, so max is 3 and the loop tries Deserted, Available, then
        // OutOfService. InUse is never searched, and with no match _currentCdn is left as it was.
        int max = Enum.GetNames(typeof(CdnState)).GetLength(0) - 1;
        for(int i=0; i<max; ++i)
        {
            if(_Find((CdnState)i, ref _currentCdn))
            {
                break;
            }
        }
    }


    private static bool _Find(CdnState state, ref string url)
    {
        bool foundRet = false;
        foreach(KeyValuePair<string, CdnState> e in _cdnTable)
        {
            if(e.Value == state)
            {
                foundRet = true;
                // The loop breaks right after this write, so enumeration never continues over the
                // changed dictionary.
                url = e.Key;
                _cdnTable[url] = CdnState.InUse;
                break;
            }
        }
        return foundRet;
    }

    private static string _RandomCdn()
    {
        string ret = null;
        if(_cdnTable.Count == 0)
        {
            return null;
        }
        // With 3 URLs, Next(3) yields 0 to 2, and the loop walks to that entry. The entry keeps
        // its stored state.
        int randomIndex = _random.Next(_cdnTable.Count);
        int i = 0;
        foreach(KeyValuePair<string, CdnState> e in _cdnTable)
        {
            if(randomIndex == i)
            {
                ret = e.Key;
                break;
            }
            ++i;
        }
        return ret;
    }

    private static Dictionary<string, CdnState> _LoadFromLocal()
    {
        if(!PlayerPrefs.HasKey(CDN_SERIALIZED_KEY))
        {
            return null;
        }

        string json = PlayerPrefs.GetString(CDN_SERIALIZED_KEY);

        Dictionary<string, CdnState> cachedCdns = JsonMapper.ToObject<Dictionary<string, CdnState>>(json);

        // if the cached cdns are all out of service

        int outOfServiceCount = 0;
        foreach(CdnState value in cachedCdns.Values)
        {
            if(value == CdnState.OutOfService)
            {
                ++outOfServiceCount;
            }
        }

        // An empty saved table also matches, since 0 equals 0.
        if(outOfServiceCount == cachedCdns.Count)
        {
            cachedCdns = null;
            PlayerPrefs.DeleteKey(CDN_SERIALIZED_KEY);
        }

        return cachedCdns;
    }

    private static void _Save()
    {
        // Nothing is written for an empty table, so earlier saved JSON stays.
        if(_cdnTable.Count == 0)
        {
            return ;
        }

        string json = JsonMapper.ToJson(_cdnTable);

        PlayerPrefs.SetString(CDN_SERIALIZED_KEY, json);
    }

}
