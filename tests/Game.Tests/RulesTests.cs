using System;
using aldetor;
using aldetor.balancing;
using aldetor.conditions;
using aldetor.statemachine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Rules the jobs rest on: balancing formulas, stored conditions, boost sums, queued wallet rewards.</summary>
    [Collection("GameState")]
    public class RulesTests
    {
        static double Value(string _formula, int _sector)
        {
            return JsonUtility.FromJson<BalancingFormula>("{" + _formula + "}").CalculateValue(_sector);
        }

        [Fact]
        public void BalancingFormulasGiveTheirSectorValuesAndExceptionsOverrideThem()
        {
            string exp = "\"FormulaType\": \"Exponential\", \"A\": 100, \"B\": 1.5";
            Assert.Equal(225, Value(exp, 3), 6);
            Assert.Equal(100, Value(exp, 0), 6);
            Assert.Equal(25, Value("\"FormulaType\": \"Linear\", \"A\": 10, \"B\": 5", 4), 6);
            string start = "\"FormulaType\": \"Exponential_StartSector\", \"A\": 10, \"B\": 2, \"C\": 3";
            Assert.Equal(10, Value(start, 2), 6);
            Assert.Equal(40, Value(start, 6), 6);
            string steps = "\"FormulaType\": \"StepTable\", \"SamplePoints\": [{\"X\": 10, \"Y\": 8}, {\"X\": 2, \"Y\": 5}]";
            Assert.Equal(0, Value(steps, 1), 6);
            Assert.Equal(5, Value(steps, 9), 6);
            Assert.Equal(8, Value(steps, 10), 6);
            // Gen_ types take the raw sector: 1 + 2*2 + 3*2^2.
            Assert.Equal(17, Value("\"FormulaType\": \"Gen_Poly2\", \"Coefficients\": [1, 2, 3]", 2), 6);
            Assert.Equal(19, Value("\"FormulaType\": \"Gen_Exponential_Legacy\", \"Coefficients\": [1, 2, 3]", 2), 6);
            Assert.Equal(0, Value("\"FormulaType\": \"Gen_Poly2\", \"Coefficients\": [1, 2]", 2), 6);
            // The first exception for a sector wins over the formula once the asset is read.
            string except = exp + ", \"serializedExceptions\": [{\"Sector\": 3, \"Value\": 7}, {\"Sector\": 3, \"Value\": 9}]";
            Assert.Equal(7, Value(except, 3), 6);
            Assert.Equal(150, Value(except, 2), 6);
        }

        [Fact]
        public void ConditionsReadBackFromTheirStoredFormEvaluateAsWritten()
        {
            GameRun.StartFresh();
            GameConditionList written = new GameConditionList();
            written.Conditions.Add(new WalletCondition { Type = WalletConditionType.Credits, Comp = GameConditionNumericComparator.greaterOrEqual, Value = 100 });
            written.Conditions.Add(new SectorCondition { Type = SectorConditionType.CurrentSector, Comp = GameConditionNumericComparator.equals, Value = GameProgressManager.Instance.CurrentSector });

            // As a config asset stores it: one data per condition (the wallet one at version 1, saved without a version).
            GameConditionList asset = JsonUtility.FromJson<GameConditionList>("{\"SerializedConditions\": [{\"Integers\": [3, 0, 3], \"Doubles\": [100]}, "
                + "{\"version\": 1, \"Integers\": [2, 1, 2, " + GameProgressManager.Instance.CurrentSector + "]}]}");
            GameConditionList direct = JsonUtility.FromJson<GameConditionList>(JsonUtility.ToJson(written));
            // Read a second time, as the engine may do: the readers start over.
            direct.OnAfterDeserialize();
            // As a pattern stores it: the list nested in a command's data.
            StateCmdList commands = new StateCmdList();
            commands.Commands.Add(new WaitForConditionCmd { Conditions = written });
            StateCmdList read = JsonUtility.FromJson<StateCmdList>(JsonUtility.ToJson(commands));
            GameConditionList nested = Assert.IsType<WaitForConditionCmd>(Assert.Single(read.Commands)).Conditions;
            // The nested data keeps its version, which picks the wallet condition's reader.
            Assert.Equal(2, nested.SerializedConditions[0].Version);

            GameConditionList[] lists = { written, asset, direct, nested };
            WalletManager.Instance.AddCredits(150 - WalletManager.Instance.Credits);
            Assert.All(lists, l => Assert.Equal(2, l.Conditions.Count));
            Assert.All(lists, l => Assert.True(l.Evaluate(null)));
            WalletManager.Instance.UseCredits(100);
            Assert.All(lists, l => Assert.False(l.Evaluate(null)));
            WalletManager.Instance.AddCredits(100);
            GameProgressManager.Instance.IncrementSector(false);
            Assert.All(lists, l => Assert.False(l.Evaluate(null)));
        }

        [Fact]
        public void BoostedValueAddsPermanentAndTemporaryThenMultipliesAndAdditiveQueriesOnlySum()
        {
            GameRun.StartFresh();
            BoostManager boosts = BoostManager.Instance;
            // Two levels of the 0.1-a-level permanent boost give 0.2.
            boosts.AddPermanentBoost(BoostType.MachineGunDamageInc, 2);
            boosts.AddTemporaryBoost(BoostType.WeaponDamageInc, 0.3);
            boosts.AddTemporaryMultiplicatorBoost(BoostType.MachineGunDamageInc, 0.25);
            boosts.AddTemporaryMultiplicatorBoost(BoostType.MachineGunDamageInc, 0.25);

            Assert.Equal((1 + 0.2 + 0.3) * 1.5, boosts.GetBoostedValue(BoostQueryType.MachineGunDamage), 6);
            Assert.Equal(1.2, boosts.GetBoostedValue(BoostQueryType.MachineGunDamage, true), 6);
            // The weapon-wide boost counts for missiles too; the machine gun's own parts do not.
            Assert.Equal(1.3, boosts.GetBoostedValue(BoostQueryType.MissileDamage), 6);
            // An additive query starts from 0, not from a factor of 1.
            Assert.Equal(0, boosts.GetBoostedValue(BoostQueryType.CritChance), 6);
        }

        [Fact]
        public void QueuedRewardIsAppliedOnceAndSurvivesARestartUntilApplied()
        {
            GameRun.StartFresh();
            WalletManager wallet = WalletManager.Instance;
            double credits = wallet.Credits, diamonds = wallet.Diamonds;
            Action apply = wallet.QueueTransaction(WalletManager.TransactionCmdType.AddCredits, 50);
            wallet.QueueTransaction(WalletManager.TransactionCmdType.AddDiamonds, 3);
            Assert.Equal(credits, wallet.Credits);
            apply();
            apply();
            Assert.Equal(credits + 50, wallet.Credits);

            GameRun.Restart();
            wallet = WalletManager.Instance;
            Assert.Equal(diamonds, wallet.Diamonds);
            wallet.ProcessAllPendingTransactions();
            wallet.ProcessAllPendingTransactions();
            Assert.Equal(diamonds + 3, wallet.Diamonds);
            Assert.Equal(credits + 50, wallet.Credits);
        }
    }
}
