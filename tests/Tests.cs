/*
 * Checks the plug-in's food-chain and weight rules and its dock-version gate directly, then runs
 * the example host end to end and reads the table it prints. Run sends Console output to a buffer
 * and calls the example's entry point, which rebuilds the world and resets ObjectDB.instance and
 * ZNetScene.instance. Because of that reset, the edits made after a Run reach only the
 * CatchRegistry.Build that follows it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Solrerix.BalancedFisherman;
using UnityEngine;
using Xunit;

public class Tests
{
    /// <summary>
    /// The input tuples become a dictionary, so naming the same input item twice would make
    /// ToDictionary throw.
    /// </summary>
    static Conversion To(string output,int amount,bool any,params (string,int)[] inputs)=>new(){Output=output,Amount=amount,Any=any,Inputs=inputs.ToDictionary(i=>i.Item1,i=>i.Item2)};
    static string Run(params string[] args)
    {
        var output=new StringWriter();
        Console.SetOut(output);
        Assembly.Load("Example").EntryPoint.Invoke(null,new object[]{args});
        return output.ToString();
    }
    static void Fails(string message)=>Assert.Contains(message,Assert.Throws<InvalidOperationException>(CatchRegistry.Build).Message);

    /// <summary>
    /// Glue is made from Raw but nothing it feeds is an eater, so it is left out of the chain.
    /// </summary>
    [Fact]
    public void FoodChainKeepsPathsFromRootToEater()=>Assert.Equal(new[]{"Fish","Raw","Stew"},
        Rules.FoodChain(new[]{"Fish"},new[]{"Stew"},new[]{To("Raw",1,false,("Fish",1)),To("Stew",1,false,("Raw",1)),To("Glue",1,false,("Raw",1))}).Order());

    /// <summary>
    /// Roots A and B weigh 1. C costs 3·1/2=1.5, which rounds up to 2. D is an any-of conversion
    /// and takes the cheaper input, B×2, so it weighs 2. E weighs 1 even though X has no weight.
    /// The conversion into A leaves A at 1. F takes the cheaper of its two conversions, which is
    /// B×2, so it weighs 2.
    /// </summary>
    [Fact]
    public void FoodWeightsRoundUpAndTakeTheCheapest()=>Assert.Equal("A=1 B=1 C=2 D=2 E=1 F=2",string.Join(" ",Rules.FoodWeights(new[]{"A","B"},
        new[]{To("C",2,false,("A",3)),To("D",1,true,("A",3),("B",2)),To("E",1,false,("B",1),("X",4)),To("A",1,false,("B",5)),To("F",1,false,("B",4)),To("F",1,false,("B",2))})
        .OrderBy(w=>w.Key).Select(w=>w.Key+"="+w.Value)));

    [Fact]
    public void CompatibilityTakesOnlyTheDockItKnows()
    {
        // An unset revision and a revision of 0 are both accepted, while any later revision, minor
        // version or a null version is refused.
        Assert.True(Compatibility.SupportedVersion(new(0,8,5))&&Compatibility.SupportedVersion(new(0,8,5,0)));
        Assert.False(Compatibility.SupportedVersion(new(0,8,5,1))||Compatibility.SupportedVersion(new(0,9,0))||Compatibility.SupportedVersion(null));
        Compatibility.RequireApi(typeof(FishingDock.Dock),typeof(FishingDock.DockContainer),typeof(ZNetView),typeof(GameObject));
        Assert.Throws<NotSupportedException>(()=>Compatibility.RequireApi(typeof(FishingDock.Dock),typeof(ZNetView),typeof(ZNetView),typeof(GameObject)));
    }

    [Fact]
    public void StartExportsTheCatches()
    {
        // Deletes the table first so that the text read afterwards can only come from this run.
        File.Delete(Path.Combine(Path.GetTempPath(),"Solrerix.BalancedFisherman.tsv"));
        var table=Run();
        Assert.Contains("catch\tFish2\tPike\t80\tdefeated_eikthyr\t1\n",table);
        Assert.Contains("stock\tFishCooked\t\t\t\t1\n",table);
    }

    [Fact]
    public void StartRefusesAnotherDockVersion()=>
        Assert.IsType<NotSupportedException>(Assert.Throws<TargetInvocationException>(()=>Run("0.9.0")).InnerException.InnerException);

    [Fact]
    public void BuildFailsOnAMissingCatchOrCookedFish()
    {
        // Each Run rebuilds the world, so every change below affects only the Build call that
        // follows it.
        Run();
        ObjectDB.instance.m_items.RemoveAll(i=>i.name=="Fish9");
        Fails("Fish9");
        Run();
        ObjectDB.instance.m_items.First(i=>i.name=="Fish7").AddComponent<Character>();
        Fails("Fish7");
        Run();
        ZNetScene.instance.m_prefabs.Clear();
        Fails("Cooked-fish stock mapping is missing.");
    }
}
