/*
 * Builds the village mayor's greeting as a single text step. It holds a localized title, a long
 * multi-line welcome picked from three hard-coded language branches, and the avatar's face. Setup
 * returns early when the action list already has steps; the scripting controller clears that list
 * when the script completes.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Scripting.ScriptActions;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptVillageMayorStandard : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }


        /// <summary>
        /// The type is written as NPCs.Avatar because UnityEngine, imported here, also defines an
        /// Avatar class, and the short name would be ambiguous.
        /// </summary>
        public void Setup(NPCs.Avatar avatar)
        {
            if (Actions.Count > 0)
                return;

            ScriptActionOutputText action1 = new ScriptActionOutputText();
            action1.Title        = LocalizationController.Current.GetValue("text.VillageMayor");
            StringBuilder builder = new StringBuilder();
            SystemLanguage lang = LocalizationController.Current.GetGameLanguage();
            // Only Simplified and Traditional Chinese have their own text; every other language
            // falls to the English branch.
            if (lang == SystemLanguage.ChineseSimplified)//ChineseSimplified
            {
                // Each Chinese branch has ten lines, while the English branch has twelve. The
                // English text adds an opening greeting and a line about building or destroying
                // blocks in the village, so the versions do not match line for line.
                builder.AppendLine("欢迎您来我们村！ 我们还在搬进去。期望很快搬好。");
                builder.AppendLine("也许你已经留意到我们已经开始准备店铺和图书馆。");
                builder.AppendLine("不久后， 你会能买你所有需要的采矿， 工具， 动物， 农业和其他东西！");
                builder.AppendLine("图书馆提供很多不同话题的书， 包括怎样建筑， 采矿， 导航等等。");
                builder.AppendLine("你有没有看到村的PixBot呢？ 它是在空中飘行的活物。");
                builder.AppendLine("我们用它来帮我们维修这个村， 提供协助采矿和照顾动物等等。");
                builder.AppendLine("我听说它们有很多功能。 但我很简单， 不懂这些事。");
                builder.AppendLine("你说PixBot是什么东西呢？ 我也不知道！ 肯定不是机器来的。");
                builder.AppendLine("无论如何， 它在那里飞好像很满意。。。");
                // The closing line in each branch uses Append, so the whole text ends without a
                // trailing line break.
                builder.Append("谢谢您的时间跟我讲！ 很高兴认识你。 欢迎您下次光临。");
            }
            else if (lang == SystemLanguage.ChineseTraditional)//ChineseTraditional
            {
                builder.AppendLine("歡迎您來我們村！ 我們還在搬進去。 期望很快搬好。");
                builder.AppendLine("也許你已經留意到我們已經開始準備店鋪和圖書館。");
                builder.AppendLine("不久後， 你會能買你所有需要的採礦， 工具， 動物， 農業和其他東西！");
                builder.AppendLine("圖書館提供很多不同話題的書， 包括怎樣建築， 採礦， 導航等等。 ");
                builder.AppendLine("你有沒有看到村的PixBot呢？ 它是在空中飄行的活物。");
                builder.AppendLine("我們用它來幫我們維修這個村， 提供協助採礦和照顧動物等等。");
                builder.AppendLine("我聽說它們有很多功能。 但我很簡單， 不懂這些事。");
                builder.AppendLine("你說PixBot是什麼東西呢？ 我也不知道！ 肯定不是機器來的。");
                builder.AppendLine("無論如何， 它在那裡飛好像很滿意。。。");
                builder.Append("謝謝您的時間跟我講！ 很高興認識你。 歡迎您下次光臨。");
            }
            else {
                builder.AppendLine("Hello!");
                builder.AppendLine("Welcome to our village! We are just moving in. Hopefully we will be settled soon. ");
                builder.AppendLine("You can see we have already started to setup the village shop and library. ");
                builder.AppendLine("You will very soon be able to purchase all of your mining, crafting, animal, farming and other goods at the shop! ");
                builder.AppendLine("Also, the library is a great place to get some books on various subjects – including tutorials on how to build, mine, navigate and other such things. ");
                builder.AppendLine("Did you see our PixBot? It is the guy flying just above your head. ");
                builder.AppendLine("We use PixBots to maintain and build our villages, farms and help out with mining. ");
                builder.AppendLine("He doesn't like it when people build in the village or destroy blocks here though... ");
                builder.AppendLine("I hear they can be used for lots of other things too, but I’m just a simple Mayor and do not understand all of these technical things. ");
                builder.AppendLine("What exactly is a PixBot you say? Good question! I’m not too sure. It certainly isn’t a robot. ");
                builder.AppendLine("It seems quite content just flying around here though... ");
                builder.Append("Anyway, I’m taking up your time. It was great to meet you and I hope you will stop by again very soon! ");
            }
            // The text is built once at setup. A later language change shows only after the list
            // is cleared and Setup runs again.
            action1.TextToOutput = builder.ToString();
            action1.Image        = avatar.ImageOfFace;
            Actions.Add(action1);
        }
    }
}
