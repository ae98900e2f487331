/*
 * Wires the game menu and its options, audio, graphics, about and contact panels to world and
 * panel methods. Button fields of the panels are wired with Bind, while other buttons are given to
 * Button by parent and name.
 */
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.UI;
using UnityEngine;

namespace PixCraft.Host
{
    public static partial class UIScene
    {
        /// <summary>The game menu with its save and exit buttons, the options, about and contact us panels.</summary>
        private static void Menu(GameObject canvas, LevelCanvasController level)
        {
            // Player looks up the contact panel and adds the language buttons inside
            // level.panelMenu, so it needs this assignment to have run.
            var menu = level.panelMenu = Inspector.Add<PanelMenu>(canvas.transform, "panelMenu");
            Bind(menu.buttonSaveGame, () => World().SaveGame());
            Button(menu.transform, "buttonResume", () => World().ShowGameMenu(false));
            Button(menu.transform, "buttonSaveAndExit", () => World().SaveGameAndReturnToMainMenu());
            Button(menu.transform, "buttonExitWithoutSaving", () => World().DoNOTSaveGameAndReturnToMainMenu());

            var options = Inspector.Add<PanelOptions>(menu.transform, "panelOptions");
            Bind(options.buttonRecalculateLighting, () => World().RecalculateLighting(true));
            Bind(options.buttonEnableLighting, options.EnableLighting);
            Bind(options.buttonDisableLighting, options.DisableLighting);
            // The two participation buttons pass Build or Spectator to the same method.
            Bind(options.buttonParticipationModeBuild, () => options.SetParticipationMode(GameController.ParticipationModes.Build));
            Bind(options.buttonParticipationModeSpectator, () => options.SetParticipationMode(GameController.ParticipationModes.Spectator));

            var audio = Inspector.Add<PanelAudioModes>(menu.transform, "panelAudioModes");
            // Each audio channel has an on and an off button for the same setter.
            Bind(audio.buttonSFXOn, () => audio.SetSFXOnOff(true));
            Bind(audio.buttonSFXOff, () => audio.SetSFXOnOff(false));
            Bind(audio.buttonBGMOn, () => audio.SetBGMOnOff(true));
            Bind(audio.buttonBGMOff, () => audio.SetBGMOnOff(false));

            var graphics = Inspector.Add<panelGraphicsModes>(menu.transform, "panelGraphicsModes");
            Bind(graphics.buttonHigh, graphics.SetGraphicsModeHigh);
            Bind(graphics.buttonMedium, graphics.SetGraphicsModeMedium);
            Bind(graphics.buttonLow, graphics.SetGraphicsModeLow);

            Inspector.Add<PanelAboutPixCraft>(menu.transform, "panelAboutPixCraft");
            var contact = Inspector.Add<PanelContactUs>(menu.transform, "panelContactUs");
            Bind(contact.buttonSubmit, contact.Submit);
            Button(contact.transform, "buttonClose", contact.Close);

            // The text panel's next button advances its text.
            Button(level.panelText.transform, "buttonNext", level.panelText.ProgressText);
        }
    }
}
