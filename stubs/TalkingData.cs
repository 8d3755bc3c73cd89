// Stand-in for TalkingData's analytics SDK (global namespace), a service that can't be had here: each
// call prints one line.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Analytics calls only print to the console and nothing reaches the TalkingData service, unlike
/// the real SDK; SetAccount returns a new object on every call, and its setters store nothing.
/// </summary>
public enum AccountType
{
    REGISTERED
}

public enum Gender
{
    UNKNOW
}

public static class TalkingDataGA
{
    public static void OnStart(string appId, string channelId) =>
        Console.WriteLine("analytics: session started " + appId + " " + channelId);

    public static void OnEnd() => Console.WriteLine("analytics: session ended");

    public static void OnEvent(string actionId, Dictionary<string, object> parameters) =>
        Console.WriteLine("analytics: event " + actionId + " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
}

public class TDGAAccount
{
    public static TDGAAccount SetAccount(string accountId)
    {
        Console.WriteLine("analytics: account " + accountId);
        return new TDGAAccount();
    }

    public void SetAccountType(AccountType type) => Console.WriteLine("analytics: account type " + type);

    public void SetAccountName(string accountName) => Console.WriteLine("analytics: account name " + accountName);

    public void SetAge(int age) => Console.WriteLine("analytics: age " + age);

    public void SetGameServer(string gameServer) => Console.WriteLine("analytics: game server " + gameServer);

    public void SetGender(Gender gender) => Console.WriteLine("analytics: gender " + gender);

    public void SetLevel(int level) => Console.WriteLine("analytics: level " + level);
}

public static class TDGAMission
{
    public static void OnBegin(string missionId) => Console.WriteLine("analytics: mission begun " + missionId);

    public static void OnCompleted(string missionId) => Console.WriteLine("analytics: mission completed " + missionId);

    public static void OnFailed(string missionId, string cause) =>
        Console.WriteLine("analytics: mission failed " + missionId + " " + cause);
}
