using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using System;
using System.Collections.Generic;

namespace MinigameMarathon
{
    public class MenuEngine : DrawableGameComponent
    {
        //this class handles all the menus

        //references to useful stuff that comes from this class
        private static Game game;
        private static string queuedMenu;
        private static int currentMenu;              //the position in the menu list that the menu is currently on
        private static int currentMenuItem;          //the position in the current menu items list that is currently selected
        private static bool resetCalled;

        private static int menuDescriptionTransition;
        private static int selectableMenuDescriptionTransition;

        //the various structs that, put together, define the format of the menus
        private static MenuSettings menuSettings;
        public struct MenuSettings
        {
            public int menuTransitionFrames;
            public int menuItemFrameChanges;

            public SoundEffect menuOptionChangeSoundEffect;
            public SoundEffect menuOptionSelectSoundEffect;

            public string normalOptionText;
            public string selectableOptionText;
            public float buttonIconScale;

            public MenuSettings(int menuTransitionFrames, int menuItemFrameChanges, SoundEffect menuOptionChangeSoundEffect, SoundEffect menuOptionSelectSoundEffect, string normalOptionText, string selectableOptionText, float buttonIconScale)
            {
                this.menuTransitionFrames = menuTransitionFrames;
                this.menuItemFrameChanges = menuItemFrameChanges;
                this.menuOptionChangeSoundEffect = menuOptionChangeSoundEffect;
                this.menuOptionSelectSoundEffect = menuOptionSelectSoundEffect;
                this.normalOptionText = normalOptionText;
                this.selectableOptionText = selectableOptionText;
                this.buttonIconScale = buttonIconScale;
            }
        }

        private static MenuTitleFormat menuTitleFormat;
        public struct MenuTitleFormat
        {
            public int fontSize;
            public int X;
            public int Y;
            public int transitionX;
            public int transitionY;
            
            public Color colour;

            public MenuTitleFormat(int fontSize, int X, int Y, int transitionX, int transitionY, Color colour)
            {
                this.fontSize = fontSize;
                this.X = X;
                this.Y = Y;
                this.transitionX = transitionX;
                this.transitionY = transitionY;
                this.colour = colour;
            }
        }

        private static MenuItemsFormat menuItemsFormat;
        public struct MenuItemsFormat
        {
            public int fontSize;
            public int X;
            public int Y;
            public int spacingX;
            public int spacingY;
            
            public int transitionXFirstItem;
            public int transitionXLastItem;
            public int transitionYFirstItem;
            public int transitionYLastItem;

            public Color unselectedColour;
            public Color selectedColour;

            public MenuItemsFormat(int fontSize, int X, int Y, int spacingX, int spacingY, int transitionXFirstItem, int transitionXLastItem, int transitionYFirstItem, int transitionYLastItem, Color unselectedColour, Color selectedColour)
            {
                this.fontSize = fontSize;
                this.X = X;
                this.Y = Y;
                this.spacingX = spacingX;
                this.spacingY = spacingY;
                this.transitionXFirstItem = transitionXFirstItem;
                this.transitionXLastItem = transitionXLastItem;
                this.transitionYFirstItem = transitionYFirstItem;
                this.transitionYLastItem = transitionYLastItem;
                this.unselectedColour = unselectedColour;
                this.selectedColour = selectedColour;
            }
        }

        private static MenuDescriptionFormat menuDescriptionFormat;
        public struct MenuDescriptionFormat
        {
            public int fontSize;
            public int X;
            public int Y;
            public int transitionX;
            public int transitionY;

            public Color colour;

            public int verticalSpacing;
            public int verticalSpacingBetweenButtonsAndDescription;
            public bool multiLineMovesDescriptionUp;

            public int transitionFrames;

            public Color selectableOptionDescriptionColour;

            public MenuDescriptionFormat(int fontSize, int X, int Y, int transitionX, int transitionY, Color colour, int verticalSpacing,
                int verticalSpacingBetweenButtonsAndDescription, bool multiLineMovesDescriptionUp, int transitionFrames, Color selectableOptionDescriptionColour)
            {
                this.fontSize = fontSize;
                this.X = X;
                this.Y = Y;
                this.transitionX = transitionX;
                this.transitionY = transitionY;
                this.colour = colour;
                this.verticalSpacing = verticalSpacing;
                this.verticalSpacingBetweenButtonsAndDescription = verticalSpacingBetweenButtonsAndDescription;
                this.multiLineMovesDescriptionUp = multiLineMovesDescriptionUp;
                this.transitionFrames = transitionFrames;
                this.selectableOptionDescriptionColour = selectableOptionDescriptionColour;
            }
        }

        //sizes of shoulder buttons
        private static readonly int[] leftShoulderButtonWidths = new int[3] {(int)Text.fonts[0].MeasureString(Text.controllerButtonSpaces[0] + "  ").X,
            (int)Text.fonts[1].MeasureString(Text.controllerButtonSpaces[1] + "  ").X, (int)Text.fonts[2].MeasureString(Text.controllerButtonSpaces[2] + "  ").X};
        
        //some further definitions of useful stuff for the other classes
        private static readonly string[] emptyStringArray = new string[0];
        private static readonly string[] guideButtonText = new string[4] { "g0", "g1", "g2", "g3" };

        //store information about the menus
        private static List<string> menus = new List<string>();
        private static List<float> menuBackgroundAlphaLevels = new List<float>();
        private static List<int> menuPlayerIndexValues = new List<int>();       //which controllers are allowed to interact with the menu
        private static List<string> backMenuOptions = new List<string>();       //each menu has a button to go back always pressed, which menu item does this correspond to?
        private static List<string> menuFadeOutOption = new List<string>();     //each menu has a specific option that causes the menu to fade out
        
        private static List<List<string>> menuItems = new List<List<string>>();    //each menu has a list of these lists, one of which defines the title, the other defines item options
        private static List<List<string[]>> menuItemDescriptions = new List<List<string[]>>();
        private static List<List<MenuItemSelected>> menuItemSelectedDelegates = new List<List<MenuItemSelected>>();

        private static List<List<SelectableMenuOptionChanged>> selectableMenuOptionChangedDelegates = new List<List<SelectableMenuOptionChanged>>();    //if these are null, it's a normal menu option
        private static List<List<string[]>> selectableMenuOptionOptions = new List<List<string[]>>();                                                   //that can't be changed unless this is also null
        private static List<List<string[]>> selectableMenuOptionOptionsWithLBAndRB = new List<List<string[]>>();

        private static List<List<string>> menuToMoveTo = new List<List<string>>();
        private static List<List<MenuItemEnabled>> menuItemEnabledDelegates = new List<List<MenuItemEnabled>>();             //if this delegate exists, whether the item can be selected depends on the return value
        private static List<List<MenuItemSelected>> menuItemSelectedWhenDisabledDelegates = new List<List<MenuItemSelected>>();
        private static List<List<DefaultSelectableMenuOption>> menuItemDefaultSelectableMenuOption = new List<List<DefaultSelectableMenuOption>>();    //for selectable menu items, the default value
        private static List<List<bool>> callDelegatesWithoutLeavingMenu = new List<List<bool>>();                                                       //should the menu item select delegate be called before moving on to the next menu?
        private static List<List<bool>> menuItemTrialModeOnly = new List<List<bool>>();                                                                 //is the item only shown in trial mode?
        private static List<List<string[][]>> selectableMenuItemDescriptions = new List<List<string[][]>>();                                           //if a selectable item has a description for each option

        //bits used in drawing that need to be kept separate from this class and readible by other classes
        public static int[] menuItemFollowingTextX = new int[20];
        public static int[] menuItemFollowingTextY = new int[20];

        //delegates: These tell it to call your methods, what types of method should those be?
        public delegate string DefaultSelectableMenuOption();
        public delegate bool MenuItemEnabled();
        public delegate void MenuItemSelected();
        public delegate void SelectableMenuOptionChanged(string newItem);

        private static int menuCounter = int.MinValue;                  //used to move the menu about and transite
        private static bool calledFromLeaveMenu = false;                //is the menu currently transitioning from one to another, or as a result of the leaveMenu method?
        private static int oldCurrentMenuItem = -1;                     //used for temporarily displaying levels based on the store position

        private static int[] selectableOptionValues = new int[20];      //setting of selectable options within a menu

        //used in transitions between descriptions
        private static string[] oldDescriptionText = emptyStringArray;
        private static string[] oldSelectableDescriptionText = emptyStringArray;

        private static bool validatedMenus = false;                     //makes sure back options are valid for all menus, this is done once
        private static int menuFade = 0;                                //screen fading done due to menu transitions

        public MenuEngine(Game game, MenuSettings menuSettings, MenuTitleFormat menuTitleFormat, MenuItemsFormat menuItemsFormat, MenuDescriptionFormat menuDescriptionFormat) : base(game)
        {
            MenuEngine.game = game;
            MenuEngine.menuSettings = menuSettings;
            MenuEngine.menuTitleFormat = menuTitleFormat;
            MenuEngine.menuItemsFormat = menuItemsFormat;
            MenuEngine.menuDescriptionFormat = menuDescriptionFormat;

            // Descriptions start out fully shown, so nothing slides in on the first menu.
            menuDescriptionTransition = menuDescriptionFormat.transitionFrames;
            selectableMenuDescriptionTransition = menuDescriptionFormat.transitionFrames;

            // Draws after components with a lower DrawOrder, so the menu sits on top of them.
            this.DrawOrder = 101;
        }

        //defines a new menu
        public static void addMenu(string menuTitle, float menuBackgroundAlpha, int playerIndex, string backMenuOption, string fadeOutOption)
        {
            menus.Add(menuTitle);
            menuBackgroundAlphaLevels.Add(menuBackgroundAlpha);
            menuPlayerIndexValues.Add(playerIndex);
            backMenuOptions.Add(backMenuOption);
            menuFadeOutOption.Add(fadeOutOption);

            menuItems.Add(new List<string>());
            menuItemDescriptions.Add(new List<string[]>());
            menuItemSelectedDelegates.Add(new List<MenuItemSelected>());

            selectableMenuOptionChangedDelegates.Add(new List<SelectableMenuOptionChanged>());
            selectableMenuOptionOptions.Add(new List<string[]>());
            selectableMenuOptionOptionsWithLBAndRB.Add(new List<string[]>());

            menuToMoveTo.Add(new List<string>());
            menuItemEnabledDelegates.Add(new List<MenuItemEnabled>());
            menuItemSelectedWhenDisabledDelegates.Add(new List<MenuItemSelected>());
            menuItemDefaultSelectableMenuOption.Add(new List<DefaultSelectableMenuOption>());

            callDelegatesWithoutLeavingMenu.Add(new List<bool>());
            menuItemTrialModeOnly.Add(new List<bool>());
            selectableMenuItemDescriptions.Add(new List<string[][]>());
        }

        //adds a normal (non-selectable) item to a menu
        public static void addMenuItem(string menu, string menuItemTitle, string menuItemDescription, string nextMenu, MenuItemSelected menuItemSelectedDelegate, MenuItemSelected menuItemSelectedWhenDisabledDelegate,
            MenuItemEnabled menuItemEnabledDelegate, bool callDelegateWithoutLeavingMenu, bool trialModeOnly)
        {
            //which of the lists are we adding to?
            int menuPos = menus.IndexOf(menu);
            if (menuPos == -1)
            {
                throw new Exception("BS: Trying to add an item to a menu that doesn't exist.");
            }

            //add item to menu list
            menuItems[menuPos].Add(menuItemTitle);
            // A description font size of -1 turns descriptions off, and nothing is split then.
            menuItemDescriptions[menuPos].Add(menuDescriptionFormat.fontSize == -1 ? new string[0] : Text.splitText(menuItemDescription, (byte)menuDescriptionFormat.fontSize, 1024, 1.0f));
            menuItemSelectedDelegates[menuPos].Add(menuItemSelectedDelegate);

            selectableMenuOptionChangedDelegates[menuPos].Add(null);
            selectableMenuOptionOptions[menuPos].Add(null);
            selectableMenuOptionOptionsWithLBAndRB[menuPos].Add(null);

            menuItemEnabledDelegates[menuPos].Add(menuItemEnabledDelegate);
            menuItemSelectedWhenDisabledDelegates[menuPos].Add(menuItemSelectedWhenDisabledDelegate);
            menuToMoveTo[menuPos].Add(nextMenu);
            menuItemDefaultSelectableMenuOption[menuPos].Add(null);

            callDelegatesWithoutLeavingMenu[menuPos].Add(callDelegateWithoutLeavingMenu);
            menuItemTrialModeOnly[menuPos].Add(trialModeOnly);
            selectableMenuItemDescriptions[menuPos].Add(null);
        }

        //adds a selectable option to a menu
        public static void addSelectableMenuItem(string menu, string menuItemTitle, string menuItemDescription, string[] options,
            SelectableMenuOptionChanged selectableOptionChanged, DefaultSelectableMenuOption defaultSelectableMenuOption, string[] optionDescriptions)
        {
            //which of the lists are we adding to?
            int menuPos = menus.IndexOf(menu);
            if (menuPos == -1)
            {
                throw new Exception("BS: Trying to add an item to a menu that doesn't exist.");
            }

            //add item to menu list
            menuItems[menuPos].Add(menuItemTitle);
            menuItemDescriptions[menuPos].Add(menuDescriptionFormat.fontSize == -1 ? new string[0] : Text.splitText(menuItemDescription, (byte)menuDescriptionFormat.fontSize, 1024, 1.0f));
            menuItemSelectedDelegates[menuPos].Add(null);

            selectableMenuOptionChangedDelegates[menuPos].Add(selectableOptionChanged);
            selectableMenuOptionOptions[menuPos].Add(options);
            string[] newRetainedOptions = new string[options.Length];
            for (int i = 0; i < options.Length; i++)
            {
                // The {lb} and {rb} markers are stored with the text once here so Draw does not
                // build strings every frame.
                newRetainedOptions[i] = menuItemTitle + " {lb} " + options[i] + " {rb}";
            }
            selectableMenuOptionOptionsWithLBAndRB[menuPos].Add(newRetainedOptions);

            menuItemEnabledDelegates[menuPos].Add(null);
            menuItemSelectedWhenDisabledDelegates[menuPos].Add(null);
            menuToMoveTo[menuPos].Add("");
            menuItemDefaultSelectableMenuOption[menuPos].Add(defaultSelectableMenuOption);

            callDelegatesWithoutLeavingMenu[menuPos].Add(false);
            menuItemTrialModeOnly[menuPos].Add(false);
            // When given, optionDescriptions is read by option index, so it needs at least as many
            // entries as options.
            if (optionDescriptions != null)
            {
                //if we have specified special descriptions for each option on this selectable menu item, parse them like menu item descriptions above
                string[][] toAdd = new string[optionDescriptions.Length][];
                for (int i = 0; i < optionDescriptions.Length; i++)
                {
                    toAdd[i] = menuDescriptionFormat.fontSize == -1 ? new string[0] : Text.splitText(optionDescriptions[i], (byte)menuDescriptionFormat.fontSize, 1024, 1.0f);
                }
                selectableMenuItemDescriptions[menuPos].Add(toAdd);
            }
            else
            {
                //otherwise don't
                selectableMenuItemDescriptions[menuPos].Add(null);
            }
        }

        //resets the menu to default settings
        public static void resetMenu(bool fadeIn)
        {
            resetMenu("", "", fadeIn);
        }
        public static void resetMenu(string menuName, bool fadeIn)
        {
            resetMenu(menuName, "", fadeIn);
        }
        public static void resetMenu(string menuName, string menuItem, bool fadeIn)
        {
            //find menu
            if (menuName == "")
            {
                currentMenu = 0;
            }
            else
            {
                currentMenu = menus.IndexOf(menuName);
            }
            if (currentMenu == -1)
            {
                throw new Exception("Menu doesn't exist: " + menuName);
            }

            //find default selected menu item
            if (menuItem == "")
            {
                currentMenuItem = 0;
            }
            else
            {
                currentMenuItem = menuItems[currentMenu].IndexOf(menuItem);
            }
            //make sure default selected menu item actually exists
            if (currentMenuItem == -1)
            {
                throw new Exception("Menu item doesn't exist: " + menuItem + " (on menu: " + currentMenu + ")");
            }
            
            //miscellaneous things
            oldCurrentMenuItem = -1;
            // Starting this far below zero lets each item's slide-in start menuItemFrameChanges
            // frames after the previous one. Example: 3 frames per item and 5 items start the
            // counter at -18.
            menuCounter = -menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1);
            // Lets Update tell whether an item's selected delegate opened another menu itself; if
            // it did, the item's own next menu is not applied on top of it.
            resetCalled = true;

            //set guide buttons
            for (int a = 0; a < 4; a++)
            {
                // Every other controller slot is replaced here, and the menu's own slot is always
                // the target, so the prompt text ends up naming only that controller's guide
                // button.
                if (a != menuPlayerIndexValues[currentMenu])
                {
                    menuSettings.normalOptionText = menuSettings.normalOptionText.Replace(guideButtonText[a], guideButtonText[menuPlayerIndexValues[currentMenu]]);
                    menuSettings.selectableOptionText = menuSettings.selectableOptionText.Replace(guideButtonText[a], guideButtonText[menuPlayerIndexValues[currentMenu]]);
                }
            }

            //initialise selectable menu item options
            for (int b = 0; b < menuItemDefaultSelectableMenuOption[currentMenu].Count; b++)
            {
                // selectableOptionValues has 20 slots and is indexed by item position, so a menu
                // with more than 20 items would overflow it.
                selectableOptionValues[b] = 0;
                if (menuItemDefaultSelectableMenuOption[currentMenu][b] != null)
                {
                    string value = menuItemDefaultSelectableMenuOption[currentMenu][b]();
                    // The default value is matched by exact string equality; if no option matches,
                    // the item stays on option 0 and the change delegate is not called.
                    for (int i = 0; i < selectableMenuOptionOptions[currentMenu][b].Length; i++)
                    {
                        if (selectableMenuOptionOptions[currentMenu][b][i] == value)
                        {
                            selectableOptionValues[b] = i;
                            // The change delegate is called whenever a default matches, so game
                            // code gets the starting value every time the menu opens.
                            selectableMenuOptionChangedDelegates[currentMenu][b](value);
                            break;
                        }
                    }
                }
            }

            //fade in or not
            if (fadeIn)
            {
                menuFade = 30;
            }
        }

        public override void Update(GameTime gameTime)
        {
            //if menu system hasn't been called yet, so don't update it
            if (menuCounter == int.MinValue || currentMenu == -1)
            {
                base.Update(gameTime);
                return;
            }

            //make sure back option is valid for all menus at least once
            if (!validatedMenus)
            {
                // Runs once, on the first Update after a menu is shown, so menus added after that
                // are never checked.
                for (int a = 0; a < menus.Count; a++)
                {
                    if (backMenuOptions[a] != "" && menuItems[a].IndexOf(backMenuOptions[a]) == -1)
                    {
                        throw new Exception("BS: Back menu option '" + backMenuOptions[a] + "' is not a valid menu option.");
                    }
                }
                validatedMenus = true;
            }
            
            //update menu fade
            if (menuFade > 0)
            {
                menuFade--;
            }

            //set this to true if the menu doesn't have to transition any more. Handles changing the seelcted item when transition finishes.
            bool menuCounterEffect = false;

            //update menu counter and move the menu onto the next one as necessary
            if (menuCounter < menuSettings.menuTransitionFrames || menuCounter > menuSettings.menuTransitionFrames && menuCounter < menuSettings.menuTransitionFrames * 2 + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1))
            {
                menuCounter++;
            }
            else if (menuCounter > menuSettings.menuTransitionFrames)   //if there's a menu change
            {
                resetCalled = false;
                oldCurrentMenuItem = -1;

                if (calledFromLeaveMenu)        //if leave menu was called, move straight onto the next menu
                {
                    if (queuedMenu != null)
                    {
                        // Convert.ToString here only passes the queued name through; resetMenu
                        // then looks it up and throws if no menu has that title.
                        resetMenu(Convert.ToString(queuedMenu), false);
                        queuedMenu = null;
                    }
                    else
                    {
                        // As when a selection ends with no next menu, currentMenu goes to -1, so
                        // getCurrentMenu reports no menu after leaveMenu(null).
                        menuCounter = int.MinValue;
                        currentMenu = -1;
                    }
                    calledFromLeaveMenu = false;
                }
                else
                {
                    //otherwise, run the item selected delegate (if one exists)
                    if (menuItemSelectedDelegates[currentMenu][currentMenuItem] != null)
                    {
                        menuItemSelectedDelegates[currentMenu][currentMenuItem]();
                    }
                    //if the item selected delegate initiated another menu, it's all handled, otherwise hide the menu
                    if (resetCalled == false)
                    {
                        if (menuToMoveTo[currentMenu][currentMenuItem] != "")
                        {
                            resetMenu(menuToMoveTo[currentMenu][currentMenuItem], false);
                        }
                        else
                        {
                            menuCounter = int.MinValue;
                            // With currentMenu at -1 both Update and Draw return early until
                            // resetMenu is called again.
                            currentMenu = -1;
                        }
                    }
                }
                menuCounterEffect = true;
            }

            // menuCounterEffect stops input from being read on the same frame a menu change was
            // just processed, while the new menu's counter may still hold an old value.
            if (!menuCounterEffect && menuCounter <= menuSettings.menuTransitionFrames)             //if the menu is in a stable state
            {
                // Description transitions only advance while input is accepted, so an open message
                // freezes them part-way.
                if (game.IsActive && !Message.isActive())                                           //if game window is active and there isn't a message active, check for input and transition those descriptions.
                {
                    if (menuDescriptionTransition < menuDescriptionFormat.transitionFrames)
                    {
                        menuDescriptionTransition++;
                    }
                    if (selectableMenuDescriptionTransition < menuDescriptionFormat.transitionFrames)
                    {
                        selectableMenuDescriptionTransition++;
                    }

                    if (!Message.isActive())
                    {
                        //if the current menu item I've just ended up on is only on in trial mode and we're in full game mode, go for the very first item on the menu instead
                        if (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem])
                        {
                            currentMenuItem = 0;
                            while (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem]) { currentMenuItem++; }
                        }

                        //the next two if statements start the transition of the description at the right place
                        if (Input.movingDown(true, menuPlayerIndexValues[currentMenu]))
                        {
                            // Only restarts the description swap once more than half of the
                            // current one has played, so quick repeated moves do not restart it
                            // every frame. Mirroring the frame count keeps the visible position
                            // the same while the old text starts leaving.
                            if (menuDescriptionTransition > menuDescriptionFormat.transitionFrames / 2)
                            {
                                menuDescriptionTransition = menuDescriptionFormat.transitionFrames - menuDescriptionTransition;
                                selectableMenuDescriptionTransition = menuDescriptionFormat.transitionFrames - selectableMenuDescriptionTransition;
                                oldDescriptionText = menuItemDescriptions[currentMenu][currentMenuItem];
                                if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] != null)
                                {
                                    // The selectable description shown is indexed by the item's
                                    // current option, so it must be recorded before
                                    // currentMenuItem moves.
                                    oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]];
                                }
                                else
                                {
                                    oldSelectableDescriptionText = emptyStringArray;
                                }
                            }
                            // Wraps from the last item to the first and skips trial-only items in
                            // the full game; this would never stop if every item were hidden.
                            do { currentMenuItem++; currentMenuItem %= menuItems[currentMenu].Count; } while (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem]);

                            if (menuSettings.menuOptionChangeSoundEffect != null)
                            {
                                Audio.playSoundEffect(menuSettings.menuOptionChangeSoundEffect);
                            }
                        }
                        else if (Input.movingUp(true, menuPlayerIndexValues[currentMenu]))
                        {
                            if (menuDescriptionTransition > menuDescriptionFormat.transitionFrames / 2)
                            {
                                menuDescriptionTransition = menuDescriptionFormat.transitionFrames - menuDescriptionTransition;
                                selectableMenuDescriptionTransition = menuDescriptionFormat.transitionFrames - selectableMenuDescriptionTransition;
                                oldDescriptionText = menuItemDescriptions[currentMenu][currentMenuItem];
                                if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] != null)
                                {
                                    oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]];
                                }
                                else
                                {
                                    oldSelectableDescriptionText = emptyStringArray;
                                }
                            }
                            // Adding Count before the modulo keeps the index from going negative
                            // when stepping up from item 0.
                            do { currentMenuItem--; currentMenuItem = (currentMenuItem + menuItems[currentMenu].Count) % menuItems[currentMenu].Count; } while (!Guide.IsTrialMode && menuItemTrialModeOnly[currentMenu][currentMenuItem]);

                            if (menuSettings.menuOptionChangeSoundEffect != null)
                            {
                                Audio.playSoundEffect(menuSettings.menuOptionChangeSoundEffect);
                            }
                        }

                        //if the menu has a back option and B or Back is pressed, act as if the back option was chosen
                        const bool analogueEnabled = true;
                        // Menus with an empty back option ignore B and Back entirely. Update
                        // already checked that any non-empty back option names a real item, so
                        // IndexOf below cannot return -1.
                        bool backButton = (backMenuOptions[currentMenu] == "" ? false : (Input.stateB(analogueEnabled, menuPlayerIndexValues[currentMenu]) || Input.stateBack(analogueEnabled, menuPlayerIndexValues[currentMenu])));
                        if (backButton)
                        {
                            // Draw shows the item that was highlighted before the press instead of
                            // the back item while the menu slides out.
                            oldCurrentMenuItem = currentMenuItem;
                            currentMenuItem = menuItems[currentMenu].IndexOf(backMenuOptions[currentMenu]);
                        }

                        //interact with menu item being pressed (including selecting a selectable item, so you can see how it works in the menu system)
                        if (backButton || Input.stateStart(analogueEnabled, menuPlayerIndexValues[currentMenu]) || Input.stateA(analogueEnabled, menuPlayerIndexValues[currentMenu]) || (Input.stateRightShoulder(analogueEnabled, menuPlayerIndexValues[currentMenu]) && selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem] != null))
                        {
                            //there are two types of interaction though: Selectable menu items and normal menu items

                            //if the item is disabled
                            if (menuItemEnabledDelegates[currentMenu][currentMenuItem] != null && !menuItemEnabledDelegates[currentMenu][currentMenuItem]())
                            {
                                //the item cannot be pressed, execute delegate that handles this instead
                                menuItemSelectedWhenDisabledDelegates[currentMenu][currentMenuItem]();
                            }
                            else
                            {
                                //if there isn't a selectable option changed delegate, it's a normal menu item
                                if (selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem] == null)
                                {
                                    // These items run their delegate at once and stay on the menu,
                                    // so there is no slide-out and no next menu.
                                    if (callDelegatesWithoutLeavingMenu[currentMenu][currentMenuItem])
                                    {
                                        if (menuItemSelectedDelegates[currentMenu][currentMenuItem] == null)
                                        {
                                            throw new Exception("BS: Specified that menu item select delegate should be called before leaving menu, but didn't specify a menu item select delegate!");
                                        }
                                        menuItemSelectedDelegates[currentMenu][currentMenuItem]();
                                    }
                                    else
                                    {
                                        // Mirrors the counter across the rest point so the
                                        // slide-out starts as far from its end as the slide-in was
                                        // from its start. Example: 20 transition frames, 2 per
                                        // item, 4 items and a counter at rest of 20 gives 50 + 1 -
                                        // (20 + 10) = 21, just past rest.
                                        menuCounter = menuSettings.menuTransitionFrames * 2 + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1) + 1
                                            - (menuCounter + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1));
                                    }

                                    if (menuSettings.menuOptionSelectSoundEffect != null)
                                    {
                                        Audio.playSoundEffect(menuSettings.menuOptionSelectSoundEffect);
                                    }
                                }
                                //this is a selectable menu item
                                else
                                {
                                    //start transition of description
                                    if (selectableMenuDescriptionTransition > menuDescriptionFormat.transitionFrames / 2)
                                    {
                                        selectableMenuDescriptionTransition = menuDescriptionFormat.transitionFrames - selectableMenuDescriptionTransition;
                                        if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null)
                                        {
                                            oldSelectableDescriptionText = emptyStringArray;
                                        }
                                        else
                                        {
                                            oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]];
                                        }
                                    }

                                    //go to the next option
                                    selectableOptionValues[currentMenuItem]++;
                                    // Wraps past the last option back to the first. An empty
                                    // options array would make this a modulo by zero.
                                    selectableOptionValues[currentMenuItem] %= selectableMenuOptionOptions[currentMenu][currentMenuItem].Length;
                                    //call the selectable menu item changed delegate with this new option
                                    selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem](selectableMenuOptionOptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]);

                                    if (menuSettings.menuOptionChangeSoundEffect != null)
                                    {
                                        Audio.playSoundEffect(menuSettings.menuOptionChangeSoundEffect);
                                    }
                                }
                            }
                        }
                        //cycle back backwards through selectable menu item options
                        //(cycling forwards is the same as pressing 'A', except it doesn't leave the menu)
                        else if (Input.stateLeftShoulder(analogueEnabled, menuPlayerIndexValues[currentMenu]) && selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem] != null)
                        {
                            //start transition of description
                            if (selectableMenuDescriptionTransition > menuDescriptionFormat.transitionFrames / 2)
                            {
                                selectableMenuDescriptionTransition = menuDescriptionFormat.transitionFrames - selectableMenuDescriptionTransition;
                                if (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null)
                                {
                                    oldSelectableDescriptionText = emptyStringArray;
                                }
                                else
                                {
                                    oldSelectableDescriptionText = selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]];
                                }
                            }

                            //go to previous option
                            selectableOptionValues[currentMenuItem] += selectableMenuOptionOptions[currentMenu][currentMenuItem].Length - 1;
                            selectableOptionValues[currentMenuItem] %= selectableMenuOptionOptions[currentMenu][currentMenuItem].Length;
                            //call the selectable menu item changed delegate with this new option
                            selectableMenuOptionChangedDelegates[currentMenu][currentMenuItem](selectableMenuOptionOptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]]);

                            if (menuSettings.menuOptionChangeSoundEffect != null)
                            {
                                Audio.playSoundEffect(menuSettings.menuOptionChangeSoundEffect);
                            }
                        }
                    }
                }
            }
            
            base.Update(gameTime);
        }

        //a handy static method which takes transition values and other stuff for display options and returns them all in a single returnable float
        public static float menuScrollIn(int framesEitherSide)
        {
            if (menuCounter < menuSettings.menuTransitionFrames)
            {
                return UsefulStuff.transition(menuSettings.menuTransitionFrames - framesEitherSide, menuSettings.menuTransitionFrames, menuCounter, false, false, 1);
            }
            else
            {
                return UsefulStuff.transition(menuSettings.menuTransitionFrames + framesEitherSide, menuSettings.menuTransitionFrames, menuCounter, false, false, 1);
            }
        }

        //draws menus
        public override void Draw(GameTime gameTime)
        {
            //if menu system hasn't been called yet, so don't update it
            if (Game1.drawPass != Game1.DrawPasses._2DPass || menuCounter == int.MinValue || currentMenu == -1)
            {
                base.Draw(gameTime);
                return;
            }

            //set 'draw' versions of menuItems to old versions if there was an interaction with the menu that would make it reset to like it initially was.
            int tempCurrentMenuItem = currentMenuItem;
            if (oldCurrentMenuItem != -1)
            {
                currentMenuItem = oldCurrentMenuItem;
            }

            //ranges from 0 to menu transition frames, tells you how far the menu is currently transitioned in
            int yCoordinateSliderValue;
            // Mirrors the slide-out half so that one value covers both directions. Example: with
            // 20 transition frames a counter of 35 gives 5.
            if (menuCounter <= menuSettings.menuTransitionFrames)
            {
                yCoordinateSliderValue = menuCounter;
            }
            else
            {
                yCoordinateSliderValue = menuSettings.menuTransitionFrames * 2 - menuCounter;
            }

            //apply backdrop if it needs to be applied
            if (menuBackgroundAlphaLevels[currentMenu] != 0.0f)
            {
                UsefulStuff.blackBackground(UsefulStuff.transition(0, menuSettings.menuTransitionFrames, yCoordinateSliderValue, false, false, menuBackgroundAlphaLevels[currentMenu]));
            }

            //display the title
            if (menuTitleFormat.fontSize != -1)
            {
                Text.drawText(menus[currentMenu], (byte)menuTitleFormat.fontSize, menuTitleFormat.X + menuTitleFormat.transitionX - (int)UsefulStuff.transition(-menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1),
                    menuSettings.menuTransitionFrames - menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1), yCoordinateSliderValue, true, true, menuTitleFormat.transitionX), menuTitleFormat.Y + menuTitleFormat.transitionY -
                    (int)UsefulStuff.transition(-menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1), menuSettings.menuTransitionFrames - menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1), yCoordinateSliderValue, true, true,
                    menuTitleFormat.transitionY), menuTitleFormat.colour, Color.Black);
            }

            const bool analogueEnabled = true;

            //loop and draw the currently selected controller options
            int currentMenuItemMenuItemNumber = -1;
            for (int i = 0; i < menuItems[currentMenu].Count; i++)
            {
                // Visible items are numbered separately so hidden trial-only items leave no gap in
                // the layout.
                if (!menuItemTrialModeOnly[currentMenu][i] || Guide.IsTrialMode)
                {
                    currentMenuItemMenuItemNumber++;
                    //the transitions that affect all menu items
                    int allMenuItemsYTransitionOffset = (int)UsefulStuff.transition(0, menuItems[currentMenu].Count, currentMenuItemMenuItemNumber, false, false, menuItemsFormat.transitionYLastItem - menuItemsFormat.transitionYFirstItem) + menuItemsFormat.transitionYFirstItem;
                    int allMenuItemsXTransitionOffset = (int)UsefulStuff.transition(0, menuItems[currentMenu].Count, currentMenuItemMenuItemNumber, false, false, menuItemsFormat.transitionXLastItem - menuItemsFormat.transitionXFirstItem) + menuItemsFormat.transitionXFirstItem;

                    //this is the definition of the next two lines: menuItemsFormat.X + menuItemsFormat.spacingX * multiplierToUse + allMenuItemsXTransitionOffset
                    int tempOne = menuItemsFormat.X + menuItemsFormat.spacingX * currentMenuItemMenuItemNumber + allMenuItemsXTransitionOffset;
                    // Each item starts sliding menuItemFrameChanges frames apart, and lower items
                    // move in first.
                    menuItemFollowingTextX[i] = tempOne - (int)UsefulStuff.transition(-menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count - currentMenuItemMenuItemNumber),
                        menuSettings.menuTransitionFrames - menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count - currentMenuItemMenuItemNumber), yCoordinateSliderValue, true, true, allMenuItemsXTransitionOffset);
                    //definition of the next two lines: menuItemsFormat.Y + menuItemsFormat.spacingY * multiplierToUse + allMenuItemsYTransitionOffset
                    int tempTwo = menuItemsFormat.Y + menuItemsFormat.spacingY * currentMenuItemMenuItemNumber + allMenuItemsYTransitionOffset;
                    menuItemFollowingTextY[i] = tempTwo - (int)UsefulStuff.transition(-menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count - currentMenuItemMenuItemNumber),
                        menuSettings.menuTransitionFrames - menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count - currentMenuItemMenuItemNumber), yCoordinateSliderValue, true, true, allMenuItemsYTransitionOffset);

                    //if the item is not enabled, we need to fade it down to 50% (we need to multiply colours and alphas by this value next later on)
                    bool menuItemEnabled = menuItemEnabledDelegates[currentMenu][i] == null || menuItemEnabledDelegates[currentMenu][i]();

                    if (selectableMenuOptionChangedDelegates[currentMenu][i] == null)           //if it's a normal menu item
                    {
                        Text.drawText(menuItems[currentMenu][i], (byte)menuItemsFormat.fontSize, menuItemFollowingTextX[i], menuItemFollowingTextY[i], i == currentMenuItem ? menuItemsFormat.selectedColour * (menuItemEnabled ? 1.0f : 0.5f) : menuItemsFormat.unselectedColour * (menuItemEnabled ? 1.0f : 0.5f), Color.Black * (menuItemEnabled ? 1.0f : 0.5f));
                        // After drawing, the shared arrays hold the x just past each item's text,
                        // so other code can draw right after it. They hold 20 entries.
                        menuItemFollowingTextX[i] += (int)Text.fonts[menuItemsFormat.fontSize].MeasureString(menuItems[currentMenu][i]).X;
                    }
                    else if (selectableMenuOptionChangedDelegates[currentMenu][i] != null)      //if it's a selectable menu item
                    {
                        Text.drawText(selectableMenuOptionOptionsWithLBAndRB[currentMenu][i][selectableOptionValues[i]], (byte)menuItemsFormat.fontSize, menuItemFollowingTextX[i], menuItemFollowingTextY[i], i == currentMenuItem ? menuItemsFormat.selectedColour : menuItemsFormat.unselectedColour, Color.Black, 1.0f, 1.0f, SpriteEffects.None, i == currentMenuItem ? 1.0f : 0.35f);
                        menuItemFollowingTextX[i] += (int)Text.fonts[menuItemsFormat.fontSize].MeasureString(selectableMenuOptionOptionsWithLBAndRB[currentMenu][i][selectableOptionValues[i]]).X;
                    }
                }
            }

            //draw description text
            if (menuDescriptionFormat.fontSize != -1)
            {
                //set x and y positions
                int descriptionTextXPos = menuDescriptionFormat.X + menuDescriptionFormat.transitionX - (int)UsefulStuff.transition(-menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1),
                    menuSettings.menuTransitionFrames - menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1), yCoordinateSliderValue, true, true, menuDescriptionFormat.transitionX) + (int)UsefulStuff.doubleTransition(0,
                    menuDescriptionFormat.transitionFrames, menuDescriptionTransition, true, menuDescriptionFormat.transitionX);
                int descriptionTextYPos = menuDescriptionFormat.Y + menuDescriptionFormat.transitionY - (int)UsefulStuff.transition(-menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1),
                    menuSettings.menuTransitionFrames - menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1), yCoordinateSliderValue, true, true, menuDescriptionFormat.transitionY) + (int)UsefulStuff.doubleTransition(0,
                    menuDescriptionFormat.transitionFrames, menuDescriptionTransition, true, menuDescriptionFormat.transitionY) - (menuDescriptionFormat.multiLineMovesDescriptionUp ? (menuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 ? oldDescriptionText.Length : menuItemDescriptions[currentMenu][currentMenuItem].Length) * menuDescriptionFormat.verticalSpacing : 0) -
                    ((selectableMenuDescriptionTransition > menuDescriptionFormat.transitionFrames / 2 && selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null) ? 0 : (menuDescriptionFormat.multiLineMovesDescriptionUp ? (selectableMenuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 ? oldSelectableDescriptionText.Length : selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length) * menuDescriptionFormat.verticalSpacing : 0)) +
                    (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null ? 0 : (int)UsefulStuff.transition(menuDescriptionFormat.transitionFrames, 0, selectableMenuDescriptionTransition, true, true, (selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length - oldSelectableDescriptionText.Length) * menuDescriptionFormat.verticalSpacing)) -
                    (selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null ? 0 : (selectableMenuDescriptionTransition > menuDescriptionFormat.transitionFrames / 2 ? 0 : (selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length - oldSelectableDescriptionText.Length) * menuDescriptionFormat.verticalSpacing)) - menuDescriptionFormat.verticalSpacing + menuDescriptionFormat.verticalSpacingBetweenButtonsAndDescription;
                //draw the 'Press A/B' text or the select controls text or whatever, which always stays the same
                Text.drawText(selectableMenuItemDescriptions[currentMenu][currentMenuItem] == null ? menuSettings.normalOptionText : menuSettings.selectableOptionText, (byte)menuDescriptionFormat.fontSize, descriptionTextXPos, descriptionTextYPos, menuDescriptionFormat.colour, Color.Black, 1.0f, menuSettings.buttonIconScale, SpriteEffects.None);
                descriptionTextYPos += menuDescriptionFormat.verticalSpacingBetweenButtonsAndDescription;
                //draw the old set of descriptions if they haven't transitioned in yet, the new ones if they have
                for (int a = 0; a < (menuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 ? oldDescriptionText.Length : menuItemDescriptions[currentMenu][currentMenuItem].Length); a++)
                {
                    Text.drawText(menuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 ? oldDescriptionText[a] : menuItemDescriptions[currentMenu][currentMenuItem][a], (byte)menuDescriptionFormat.fontSize, descriptionTextXPos,
                        descriptionTextYPos, menuDescriptionFormat.colour, Color.Black);
                    descriptionTextYPos += menuDescriptionFormat.verticalSpacing;
                }
                //if we're a selectable option and either there IS an extra description or the extra description has only just started to transition out change the positions ready for drawing that in too
                if (selectableMenuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 || selectableMenuItemDescriptions[currentMenu][currentMenuItem] != null)
                {
                    descriptionTextXPos += (int)UsefulStuff.doubleTransition(0, menuDescriptionFormat.transitionFrames, selectableMenuDescriptionTransition, true, menuDescriptionFormat.transitionX);
                    descriptionTextYPos += (int)UsefulStuff.doubleTransition(0, menuDescriptionFormat.transitionFrames, selectableMenuDescriptionTransition, true, menuDescriptionFormat.transitionY);
                    //draw the old selectable descriptions if they haven't transitioned in yet, the new ones if they have
                    for (int a = 0; a < (selectableMenuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 ? oldSelectableDescriptionText.Length : selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]].Length); a++)
                    {
                        Text.drawText(selectableMenuDescriptionTransition <= menuDescriptionFormat.transitionFrames / 2 ? oldSelectableDescriptionText[a] : selectableMenuItemDescriptions[currentMenu][currentMenuItem][selectableOptionValues[currentMenuItem]][a], (byte)menuDescriptionFormat.fontSize, descriptionTextXPos,
                            descriptionTextYPos, menuDescriptionFormat.selectableOptionDescriptionColour, Color.Black);
                        descriptionTextYPos += menuDescriptionFormat.verticalSpacing;
                    }
                }
            }

            //return menu item value back to actual selected value(a.k.a don't draw it as the old value but as the new value)
            if (oldCurrentMenuItem != -1)
            {
                currentMenuItem = tempCurrentMenuItem;
            }

            //draw menu fade effects
            if (menuFade != 0)
            {
                // menuFade counts down from 30 in Update, so this fades the screen in over 30
                // frames.
                UsefulStuff.fadeScreen(1, 30, Math.Abs(menuFade), true);
            }
            //draw fade out effect
            int framesOfFade = Math.Min(menuSettings.menuTransitionFrames + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1) - 1, 30);
            int menuCounterMax = menuSettings.menuTransitionFrames * 2 + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1);
            if (menuCounter > menuCounterMax - framesOfFade && menuItems[currentMenu][currentMenuItem] == menuFadeOutOption[currentMenu])
            {
                UsefulStuff.fadeScreen(menuCounterMax - framesOfFade, menuCounterMax, menuCounter, true);
            }
            
            //now the base class can draw itself
            base.Draw(gameTime);
        }

        public static bool onMainMenu()
        {
            return (Game1.gameState == Game1.GameState.TitleScreen && currentMenu == 0);
        }

        public static void leaveMenu(string nextMenu)
        {
            if (currentMenu < 0)
            {
                return;
            }
            calledFromLeaveMenu = true;
            queuedMenu = nextMenu;
            // Same mirroring as selecting a normal item, so a menu that is still sliding in
            // reverses from its current position; calledFromLeaveMenu then makes Update skip the
            // item delegates and go straight to the queued menu.
            menuCounter = menuSettings.menuTransitionFrames * 2 + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1) + 1 - (menuCounter + menuSettings.menuItemFrameChanges * (menuItems[currentMenu].Count + 1));
        }

        public static void leaveMenuImmediately()
        {
            menuCounter = int.MinValue;
            currentMenu = -1;
        }

        //returns the title of the current menu
        public static string getCurrentMenu()
        {
            if (currentMenu != -1)
            {
                return menus[currentMenu];
            }
            else
            {
                return "";
            }
        }
        public static string getCurrentMenuItem()
        {
            // getHighlightedMenuItem returns the raw index, which counts hidden trial-only items
            // too.
            if (currentMenu != -1 && currentMenuItem != -1)
            {
                return menuItems[currentMenu][currentMenuItem];
            }
            else
            {
                return "";
            }
        }
        public static int getHighlightedMenuItem()
        {
            if (currentMenu != -1)
            {
                return currentMenuItem;
            }
            else
            {
                return -1;
            }
        }

        public static bool menuCurrentlyTransitioning()
        {
            // Counts any state other than at rest as moving, including while sliding in.
            return (menuCounter != int.MinValue && !(menuSettings.menuTransitionFrames == menuCounter));
        }
    }
}
