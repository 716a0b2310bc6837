/*
 * Tests NetManager end to end against the in-process GameServer. ServerFixture starts the server
 * on a loopback port and calls NetManager.Init before the tests run, so the tests share one server
 * and its per-device state. Answer turns NetManager's callback style into a return value. The
 * tests check the form of each answer, that saved data and bonus counts persist between calls, and
 * that nothing is sent when the internet or the server can't be reached.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Solrenix.Net;
using UnityEngine;
using Xunit;

namespace Solrenix.Tests
{
    /// <summary>
    /// Starts the game server stand-in on a free loopback port and initializes NetManager with it, once a process
    /// </summary>
    public class ServerFixture
    {
        public const string LatestVersion = "2.0";

        public ServerFixture()
        {
            string url = FreeUrl();
            GameServer.GameServer.Start(url, LatestVersion);
            NetManager.Init(url);
        }

        public static string FreeUrl()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once so the
            // server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            return url;
        }
    }

    public class NetManagerTests : IClassFixture<ServerFixture>
    {
        delegate void Call(NetManager.ServerSimpleResponse callback);

        static NetResponse Answer(Call call)
        {
            // The answer is read as soon as call returns, so the callback must have run by then;
            // otherwise the result keeps the "no answer" text.
            NetResponse answer = new NetResponse { Text = "no answer" };
            call(response => answer = response);
            return answer;
        }

        [Fact]
        public void ParseServerResponseReadsPairsAndLeavesOutOtherPieces()
        {
            // The expected pairs show that the surrounding spaces and newline are dropped, a piece
            // without '=' is left out, and a value is split only at its first '=', so "QQ==" keeps
            // its padding.
            Dictionary<string, string> pairs = NetManager.ParseServerResponse("  os=android&update=1&broken&data=QQ==\n");

            Assert.Equal(new Dictionary<string, string> { { "os", "android" }, { "update", "1" }, { "data", "QQ==" } }, pairs);
        }

        [Fact]
        public void SavedProgressIsLoadedBack()
        {
            Assert.Equal("result=ok", Answer(callback => NetManager.SaveProgress("first", callback)).Text);
            Answer(callback => NetManager.SaveProgress("second", callback));

            NetResponse loaded = Answer(NetManager.LoadProgress);

            Assert.Equal(NetResponseType.Ok, loaded.ResponseType);
            Assert.Equal("second", loaded.Text);
        }

        [Fact]
        public void BonusesCountUpAndTheResetSetsThemBack()
        {
            // Starts from a known zero, since the count lives in the shared server.
            Answer(NetManager.ResetBonuses);
            Assert.Equal("bonus=1", Answer(NetManager.GetBonuses).Text);
            Assert.Equal("bonus=2", Answer(NetManager.GetBonuses).Text);
            Assert.Equal("bonus=0", Answer(NetManager.ResetBonuses).Text);
            Assert.Equal("bonus=1", Answer(NetManager.GetBonuses).Text);
        }

        [Fact]
        public void VersionCheckCarriesTheOsAndTheAppVersion()
        {
            // Application.version is a static field, so the test sets the version NetManager sends
            // before each call; matching the server's latest gives update=0.
            Application.version = ServerFixture.LatestVersion;
            Assert.Equal("update=0", Answer(callback => NetManager.CheckVersion("android", callback)).Text);

            Application.version = "1.0";
            Assert.Equal("os=ios&update=1", Answer(callback => NetManager.CheckVersion("ios", callback)).Text);
        }

        [Fact]
        public void UploadedTextureArrivesAsJpeg()
        {
            Dictionary<string, string> pairs = NetManager.ParseServerResponse(Answer(callback => NetManager.UploadScreenshot(new Texture2D(64, 48), callback)).Text);

            byte[] picture = File.ReadAllBytes(pairs["file"]);
            // 0xFF 0xD8 is the JPEG start-of-image marker, and the byte count must match the file
            // the server wrote.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { picture[0], picture[1] });
            Assert.Equal(pairs["bytes"], picture.Length.ToString());
        }

        [Fact]
        public void UnreachableInternetOrServerGivesAnErrorAndSendsNothing()
        {
            Answer(callback => NetManager.SaveProgress("kept", callback));

            Application.internetReachability = NetworkReachability.NotReachable;
            NetResponse response = Answer(callback => NetManager.SaveProgress("lost", callback));
            // Reachability is set back before the asserts so that a failure can't leave later
            // tests offline.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            Assert.Equal(NetResponseType.Error, response.ResponseType);
            Assert.Equal(NetErrorType.InternetReachability, response.ErrorType);
            Assert.Equal(NetManager.GetErrorDescription(NetErrorType.InternetReachability), response.Text);
            // Loading "kept" shows that the refused save sent nothing to the server.
            Assert.Equal("kept", Answer(NetManager.LoadProgress).Text);

            FieldInfo serverURL = typeof(NetManager).GetField("_serverURL", BindingFlags.NonPublic | BindingFlags.Static);
            object url = serverURL.GetValue(null);
            // A fresh free URL has no listener, so the request fails to connect; the private field
            // is restored before the assert.
            serverURL.SetValue(null, ServerFixture.FreeUrl());
            response = Answer(NetManager.LoadProgress);
            serverURL.SetValue(null, url);

            Assert.Equal(NetErrorType.ServerReachability, response.ErrorType);
        }
    }
}
