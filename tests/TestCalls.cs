using System;
using System.Linq;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using UnityEngine;
using Xunit;

/// <summary>
/// Helpers the test classes share (they take them by `using static TestCalls;`): the SDK's calls run until they
/// answer, its users signed up and logged in, and the game's start state reset as a new process has it.
/// </summary>
static class TestCalls
{
	/// <summary>Runs frames in real time until the callback answers; gives what it was called with.</summary>
	public static T Call<T>(Action<Action<T>> start)
	{
		bool done = false;
		T result = default(T);
		start(r => { result = r; done = true; });
		Assert.True(Engine.Run(30f, () => done), "no answer in time");
		return result;
	}

	public static (T, Error) Call<T>(Action<Action<T, Error>> start)
	{
		return Call<(T, Error)>(cb => start((r, e) => cb((r, e))));
	}

	/// <summary>A new user (the name and a unique tail) signed up and logged in, as a second device's player would be.</summary>
	public static User SignUpAndLogIn(string name)
	{
		var (user, error) = Call<User>(cb => FASUser.SignUp(name + Guid.NewGuid().ToString("N").Substring(0, 6), cb));
		Assert.Null(error);
		Assert.Null(Call<Error>(cb => FASUser.RelogIn(cb)));
		return FASUser.LoadSignedUpUsers().Last(u => u.Id == user.Id);
	}

	public static void LogInAs(User saved)
	{
		FASUser.LogOut();
		Assert.Null(Call<Error>(cb => FASUser.LogIn(saved.Id, saved.Token, cb)));
		Assert.Equal(saved.Id, FAS.CurrentUser.Id);
	}

	/// <summary>What a new process starts without: a scene to start from, the ads set up.</summary>
	public static void ResetStartState()
	{
		HomeMainManager.homeState = HomeMainManager.HomeState.NULL;
		AdiMobileManager.imSetup = AdOperator.iMobSetup = false;
	}

	/// <summary>DataBase loads once a process: other tests may have loaded it from another folder.</summary>
	public static void ReloadDataBase()
	{
		DataBase.Instance.LoadPlayerInfo();
		DataBase.Instance.LoadCharInfo();
	}
}
