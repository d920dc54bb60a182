using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MobileFPS;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RunnerUiTests : SceneTest
{
    // A local HTTP server: /img gives imageBody, /link the link text, any other path 404.
    static TcpListener Serve(byte[] imageBody, string link)
    {
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                using (TcpClient c = await server.AcceptTcpClientAsync())
                {
                    NetworkStream s = c.GetStream();
                    byte[] buf = new byte[4096];
                    int n = await s.ReadAsync(buf, 0, buf.Length);
                    string request = Encoding.ASCII.GetString(buf, 0, n);
                    bool isImage = request.StartsWith("GET /img");
                    bool found = isImage || request.StartsWith("GET /link");
                    byte[] body = isImage ? imageBody : Encoding.UTF8.GetBytes(found ? link : "Not Found");
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    await s.WriteAsync(head, 0, head.Length);
                    await s.WriteAsync(body, 0, body.Length);
                }
            }
        });
        return server;
    }

    // A PNG signature and IHDR chunk of a 64 x 32 image.
    static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32, 8, 6, 0, 0, 0 };

    // Runs DownloadBitly in a scene with its UI objects until the link or image is shown (bounded).
    static DownloadBitly RunDownload(bool online, byte[] image, out Image button, out Text publisher, out GameObject light, string linkPath = "/link")
    {
        light = Make("Download_Light_Animation");
        button = Make("Download_Button", typeof(Image)).GetComponent<Image>();
        publisher = Make("Download_Button_Publisher_Text", typeof(Text)).GetComponent<Text>();
        DownloadBitly d = Make("Download", typeof(DownloadBitly)).GetComponent<DownloadBitly>();
        light.SetActive(false);
        TcpListener server = Serve(image, "https://example.test/app");
        string root = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
        d.Image = root + "/img";
        d.Link = root + linkPath;
        d.publisherName = "Pub";
        if (online)
            EngineHost.SetReachability(NetworkReachability.ReachableViaLocalAreaNetwork);
        for (int i = 0; i < 500 && (i == 0 || online && Get<string>(d, "downloadedLink").StartsWith("market") && button.sprite == null); i++)
        {
            EngineHost.Step(0.02f);
            Thread.Sleep(5);
        }
        server.Stop();
        return d;
    }

    [Fact]
    public void Job7_OnlineDownloadShowsImageAndOpensDownloadedLink()
    {
        Image button;
        Text publisher;
        GameObject light;
        DownloadBitly d = RunDownload(true, Png, out button, out publisher, out light);
        Assert.Equal(64, button.sprite.texture.width);
        Assert.Equal(new Rect(0, 0, 64, 32), button.sprite.rect);
        Assert.False(publisher.enabled);
        Assert.True(light.activeSelf);
        d.ButtonClick();
        Assert.Equal("https://example.test/app", EngineHost.OpenedUrls[0]);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(false, "market://search?q=pub:Pub")]
    [InlineData(true, "https://example.test/app")]
    public void Job7_OfflineOrNoPngKeepsPublisherText(bool online, string url)
    {
        Image button;
        Text publisher;
        GameObject light;
        DownloadBitly d = RunDownload(online, Encoding.ASCII.GetBytes("not a png"), out button, out publisher, out light);
        Assert.Equal("Pub", publisher.text);
        Assert.True(publisher.enabled);
        Assert.Null(button.sprite);
        Assert.False(light.activeSelf);
        d.ButtonClick();
        Assert.Equal(url, EngineHost.OpenedUrls[0]);
    }

    [Fact]
    public void Job7_FailedLinkDownloadKeepsStoreSearchLink()
    {
        Image button;
        Text publisher;
        GameObject light;
        DownloadBitly d = RunDownload(true, Png, out button, out publisher, out light, "/missing");
        d.ButtonClick();
        Assert.Equal("market://search?q=pub:Pub", EngineHost.OpenedUrls[0]);
    }

    static RandomAmmo Ammo(params int[] bought)
    {
        foreach (int b in bought)
            PlayerPrefs.SetInt("BoughtWeapon" + b, 1);
        PlayerPrefs.SetInt("BoughtWeapon0", 2);
        RandomAmmo ammo = Make("Ammo", typeof(RandomAmmo)).GetComponent<RandomAmmo>();
        ammo.weapons = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            ammo.weapons[i] = Make("w" + i);
            ammo.weapons[i].transform.SetParent(ammo.transform);
            ammo.weapons[i].SetActive(false);
        }
        EngineHost.Step(0.02f);
        return ammo;
    }

    [Fact]
    public void Job9_RandomAmmoShowsOneBoughtWeapon()
    {
        RandomAmmo ammo = Ammo(1, 3);
        Assert.Equal(new[] { 1, 3 }, ammo.randomList);
        Assert.Contains(ammo.randomWeapon, ammo.randomList);
        Assert.Equal(new[] { ammo.randomWeapon }, Array.FindAll(new[] { 0, 1, 2, 3 }, i => ammo.weapons[i].activeSelf));
    }

    [Fact]
    public void Job9_NothingBoughtThrowsAndShowsNothing()
    {
        RandomAmmo ammo = Ammo();
        Assert.IsType<ArgumentOutOfRangeException>(Assert.Single(EngineHost.Exceptions));
        Assert.DoesNotContain(ammo.weapons, w => w.activeSelf);
    }

    // One app launch: a fresh scene object whose Awake runs with its fields set, as a scene load does.
    static RateDialog Launch()
    {
        GameObject go = Make("Rate");
        go.SetActive(false);
        RateDialog r = go.AddComponent<RateDialog>();
        r.RatePanel = Make("RatePanel");
        r.packageName = "com.x";
        r.developerName = "Dev";
        go.SetActive(true);
        return r;
    }

    [Fact]
    public void Job10_RatePanelFromSecondLaunch_YesRatesAndNeverAgain()
    {
        Assert.False(Launch().RatePanel.activeSelf);
        RateDialog r = Launch();
        Assert.True(r.RatePanel.activeSelf);
        Assert.Equal("com.x", PlayerPrefs.GetString("packagename"));
        r.ClickYes();
        Assert.False(r.RatePanel.activeSelf);
        Assert.Equal("market://details?id=com.x", Assert.Single(EngineHost.OpenedUrls));
        for (int i = 3; i <= 12; i++)
            Assert.False(Launch().RatePanel.activeSelf);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(false, 10)]
    [InlineData(true, 4)]
    public void Job10_NoReturnsOn10thLaterOn4th(bool later, int back)
    {
        Launch();
        RateDialog r = Launch();
        if (later)
            r.ClickRemindMeLater();
        else
            r.ClickNo();
        Assert.False(r.RatePanel.activeSelf);
        for (int i = 3; i < back; i++)
            Assert.False(Launch().RatePanel.activeSelf);
        Assert.True(Launch().RatePanel.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("RateNumber"));
        Assert.True(Launch().RatePanel.activeSelf);
    }

    [Fact]
    public void Job10_ShareMoreGamesAndResetWipesEveryKey()
    {
        Launch();
        RateDialog r = Launch();
        r.ClickYes();
        PlayerPrefs.SetInt("BoughtWeapon1", 1);
        r.Share();
        r.MoreGames();
        Assert.EndsWith("https://play.google.com/store/apps/details?id=com.x", Assert.Single(MobileNative.SharedMessages));
        Assert.Equal("market://search?q=pub:Dev", EngineHost.OpenedUrls[1]);
        r.Reset();
        Assert.Equal(0, PlayerPrefs.GetInt("BoughtWeapon1"));
        Assert.False(Launch().RatePanel.activeSelf);
        Assert.True(Launch().RatePanel.activeSelf);
    }

    [Fact]
    public void Job11_RotateSpins100DegreesASecondAboutLocalZ()
    {
        Transform t = Make("Spinner", typeof(Rotate)).transform;
        t.rotation = Quaternion.Euler(0f, 90f, 0f);
        EngineHost.Step(0.5f);
        EngineHost.Step(0.4f);
        Assert.True((t.forward - Vector3.right).magnitude < 1e-3f);
        Assert.True((t.up - Vector3.forward).magnitude < 1e-3f, t.up.ToString());
    }

    [Fact]
    public void Job12_PlayerEnteringVestAreaSetsLeavingClears()
    {
        GameObject area = Make("VestArea", typeof(SphereCollider), typeof(VestArea));
        area.GetComponent<SphereCollider>().isTrigger = true;
        area.GetComponent<SphereCollider>().radius = 2f;
        GameObject zombie = Make("Zombie", typeof(SphereCollider));
        GameObject player = Make("Player", typeof(SphereCollider));
        player.tag = "Player";
        player.transform.position = new Vector3(10f, 0f, 0f);
        EngineHost.Step(0.02f);
        // Another collider in the area, or leaving it, leaves the flag alone.
        Assert.False(PlayerControl.isVestArea);
        player.transform.position = new Vector3(1f, 0f, 0f);
        EngineHost.Step(0.02f);
        Assert.True(PlayerControl.isVestArea);
        zombie.transform.position = new Vector3(10f, 0f, 0f);
        EngineHost.Step(0.02f);
        Assert.True(PlayerControl.isVestArea);
        player.transform.position = new Vector3(10f, 0f, 0f);
        EngineHost.Step(0.02f);
        Assert.False(PlayerControl.isVestArea);
    }

    [Fact]
    public void Job15_FlameHitDamagesHitObjectAndItsParents()
    {
        GameObject flame = Make("Flame", typeof(ParticleSystem), typeof(flamedamage));
        ExplosiveBarrel outer = Make("Outer", typeof(ExplosiveBarrel)).GetComponent<ExplosiveBarrel>();
        ExplosiveBarrel inner = Make("Inner", typeof(ExplosiveBarrel)).GetComponent<ExplosiveBarrel>();
        GameObject hit = Make("Hit", typeof(SphereCollider));
        inner.transform.SetParent(outer.transform);
        hit.transform.SetParent(inner.transform);
        flame.SendMessage("OnParticleCollision", hit);
        flame.SendMessage("OnParticleCollision", inner.gameObject);
        Assert.Equal(70f, inner.health);
        Assert.Equal(70f, outer.health);
        Assert.Empty(EngineHost.Exceptions);
    }
}
