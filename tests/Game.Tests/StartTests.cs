// Issue 3: the program's start, the update prompt and the exit prompt.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    public StartTests(GameFixture fixture) : base(fixture) { }

    [Fact]
    public void BootsThroughTheSplashToTheLocalizedTitleScreen()
    {
        BootToTitle();
        Assert.Contains("[TitleScreen]", ScreenText);
        Assert.Contains("PLAY NOW", ScreenText);
    }
}
