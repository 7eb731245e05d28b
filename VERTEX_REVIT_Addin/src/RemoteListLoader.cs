/*
 * Fetches two string lists from a server with HTTP GET and parses each JSON array body with
 * Json.NET; both URLs start from the shared ServerAddress field.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

//
//用于和服务器通讯的功能
//
//
static class RemoteListLoader
{
    // The server the lists are fetched from; a run on another machine points it there.
    internal static string ServerAddress = @"https://developapi.garvalio.com";

    // 获取 activity 列表
    static async public Task<List<string>> FetchActivitiesAsync()
    {
        var httpClient = new HttpClient();
        var response = await httpClient.GetAsync(ServerAddress + @"/mycloud/public/getActivities/zenrono").ConfigureAwait(false);

        // A non-success status throws HttpRequestException here, so callers get an exception
        // rather than a list.
        response.EnsureSuccessStatusCode();

        var data = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

        return data;
    }

    //获取自动展示功能点的列表
    static async public Task<List<string>> FetchAppFunctionsAsync(string area = null)
    {
        var httpClient = new HttpClient();

        // A null area formats as empty text, so the query ends in area= with no value.
        var url = string.Format(ServerAddress + @"/mycloud/public/getAppFuncs/zenrono?area={0}", area);
        var response = await httpClient.GetAsync(url).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var data = JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync());

        return data;
    }
}
