/*
 * Runs a two-step menu in Unity's immediate-mode GUI: the player picks a machine, then a
 * character, then the Race level loads. Start builds the item arrays from the texture lists,
 * places the machine highlight and fades the menu in; Update moves the selection with the arrow
 * keys, and OnGUI draws each screen and hit-tests the mouse by hand against slanted bands and
 * circular buttons. Every selection change is passed to selectionCamera. FadeMenu and FadeTeam
 * drive alpha fields through Tweener and swap the menu or machine halfway through the fade. The
 * static selection fields keep their values when the scene is loaded again.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))]
[RequireComponent (typeof (AudioListener))]
public class SelectionGUI : MonoBehaviour {
	/// <summary>
	/// Values double as array indices (Start casts the loop index), so the texture arrays must
	/// follow this order; NONE comes last and is never given to an item.
	/// </summary>
	public enum CharacterType {PLAYER_01, PLAYER_02, PLAYER_03, NONE};
	/// <summary>
	/// Machines 0 to 4 form the first column and 5 onward the second, which starts at row 2 (row =
	/// index - 3).
	/// </summary>
	public enum MachineType {MACH_01, MACH_02, MACH_03, MACH_04, MACH_05, MACH_06, MACH_07, MACH_08, MACH_09, MACH_10, NONE};
	
	public class Character {
		public CharacterType characterType;
		public Texture characterTexture;
	}
	
	public class Machine {
		public MachineType machineType;	
		public Texture machineTexture;	
	}	
	
	private enum MenuType {NONE, CHOOSING_MACHINE, CHOOSING_CHARACTER};
		
	/// <summary>
	/// Saved when the exit button is used and restored by Start, so the window mode survives
	/// another play.
	/// </summary>
	public static bool fullScreenState; 
	public Texture fullScreenTexture, exitTexture, selectMachineTexture, nextButtonTexture, backButtonTexture; 
	public Texture[] machinesTexture;
	public Texture machinesMaskTexture;
	public Texture logoTexture;
	
	public Texture[] charactersTexture;
	public Texture[] teamsTexture;
	public Texture selectCharactersTexture;
	public Texture selectionMaskCharactersTexture;
	
	/// <summary>
	/// Static, so the chosen character and machine are kept when this scene is loaded again.
	/// </summary>
	private static CharacterType currentCharacter;
	private CharacterType lastCharacter;
	private static MachineType currentMachine;
	private MenuType currentMenu = MenuType.CHOOSING_MACHINE;
	private CharacterType pointedCharacter = CharacterType.NONE;
	private MachineType lastMachine = MachineType.NONE;
	private MachineType pointedMachine = MachineType.NONE;
	
	private float oldScreenHeight;
	/// <summary>
	/// Horizontal position of the character highlight; OnGUI tweens it to 49, 103 or 159 for the
	/// three characters.
	/// </summary>
	private float xSelection;
	
	/// <summary>
	/// Position of the machine highlight, tweened by OnGUI when currentMachine changes.
	/// </summary>
	private float xSelectedMachine, ySelectedMachine;
	
	/// <summary>
	/// Seconds per row of travel, so a move of two rows tweens for 0.1 s.
	/// </summary>
	private float machineSelectionTime = 0.05f;
	private Equations.Transition machineTransition = Equations.EaseNone;
	private float characterSelectionTime = 0.05f;
	private Equations.Transition characterTransition = Equations.EaseNone;
	
	/// <summary>
	/// True while the mouse is over no item or button in the current GUI event.
	/// </summary>
	private bool outSelectionItem;
	/// <summary>
	/// Set by a press that starts outside every item; until the next mouse up, hover and clicks are
	/// ignored, so dragging from empty space onto a button does not press it.
	/// </summary>
	private bool clickedOutItem;
	/// <summary>
	/// True during menu transitions and after the race is started; mouse handling in OnGUI is
	/// skipped while set.
	/// </summary>
	private bool blocked;
	
	/// <summary>
	/// Alpha applied to the menu contents while changingMenu is set; tweened between 0 and 1 by
	/// Start and FadeMenu.
	/// </summary>
	private float alphaChangingMenu;
	private bool changingMenu;
	
	private float alphaChangingMachine;
	private bool changingMachine;	
			
	private GameObject externalInterface;
	
	public OrbitCamera orbitCamera;
	public SelectionCamera selectionCamera;
	
	/// <summary>
	/// Boundaries relative to the slanted left edge: character i lies between entries i and i+1, so
	/// three characters need four entries.
	/// </summary>
	private float[] offsetCharacters = {-40f, 20f, 70f, 129f};
	/// <summary>
	/// The first column uses entries 1 to 2 (-24 to 28) and the second uses entries 0 to 1 (-76 to
	/// -24).
	/// </summary>
	private float[] offsetMachines = {-76f, -24f, 28f};
	
	private Character[] characters;
	private Machine[] machines;
	
	public AudioSource audioNext;
	
	protected GUIStyle nullStyle = new GUIStyle();	
	
	private float yRelativeCharacter = 0.422f;
	private float yRelativeMachine = 0.392f;
	private float yRelativeBackButton;
	private float yRelativeNextButton;
	
	void Start ()
	{
		blocked = false;
		
		// reset fullscreen state, for multiple times game is played
		if (fullScreenState != Screen.fullScreen) 
			GameController.SetFullScreen(fullScreenState);
		
		// xSelection starts at 49, the highlight spot for PLAYER_01. lastCharacter also defaults
		// to PLAYER_01, so a different remembered character makes OnGUI tween the highlight from
		// here.
		currentMenu = MenuType.CHOOSING_MACHINE;
		xSelection = 49;
		
		// Each item's type is its index cast to the enum, so texture order sets the type.
		characters = new Character[charactersTexture.Length];
		for (var i = 0; i < characters.Length; i++)
		{
			characters[i] = new Character();	
			characters[i].characterTexture = charactersTexture[i];
			characters[i].characterType = (CharacterType)i;
		}
			
		machines = new Machine[machinesTexture.Length];
		for (var i = 0; i < machines.Length; i++)
		{
			machines[i] = new Machine();	
			machines[i].machineTexture = machinesTexture[i];
			machines[i].machineType = (MachineType)i;
		}		
		
		// OnGUI compares against this to spot a change in window height.
		oldScreenHeight = Screen.height;
		yRelativeBackButton = 0.426f * Screen.height + 70;
		yRelativeNextButton = 0.426f * Screen.height;
		
		// Puts the highlight straight on the remembered machine without a tween. Example at height
		// 600, index 2: y = 235.2 - 3 + 76 = 308.2 and x = 0.439 × 269 - 24 - 3 ≈ 91.1.
		// lastMachine is still NONE, so the first OnGUI only records the machine.
		var machineIndex = (int)currentMachine;
		ySelectedMachine = yRelativeMachine * Screen.height - 3 + (machineIndex + (machineIndex >= 5 ? -3 : 0)) * 38;
		xSelectedMachine = 0.4390244f * ySelectedMachine + 0.4390244f * (196 - yRelativeMachine * Screen.height) + offsetMachines[machineIndex >= 5 ? 0 : 1] + (machineIndex >= 5 ? -4 : -3);
		
		// Spot 0 is the machine view and spot 1 the character view; both get their remembered
		// target.
		selectionCamera.GoToSpot(0);		
		
		selectionCamera.SetSpotTarget(0, (int)currentMachine);
		selectionCamera.SetSpotTarget(1, (int)currentCharacter);
		
		// Fades the menu in over half the camera's spot transition.
		alphaChangingMenu = 0;
		changingMenu = true;
		
		Tweener.AddTween(this, "alphaChangingMenu", 1f, selectionCamera.spotTransitionLength/2f, delegate() {
			changingMenu = false;
		});
	}
	
	void Update ()
	{
		// Keys are ignored while timeScale is 0, which the exit button sets outside the editor.
		if (Input.GetKeyDown("f") && Time.timeScale != 0) 
			GameController.SetFullScreen(!Screen.fullScreen);	
		
		if (Input.GetKeyDown("right") && Time.timeScale != 0)
		{
			switch (currentMenu)
			{
				case MenuType.CHOOSING_MACHINE:								
					// Wraps around: with 10 machines, 9 becomes 0. currentMachine itself changes
					// only at the middle of FadeTeam.
					var nextMachine = ((int)currentMachine + 1) % machines.Length;	
					FadeTeam((MachineType)nextMachine);
					selectionCamera.GoToTarget(nextMachine);				
					break;
				case MenuType.CHOOSING_CHARACTER:	
					// Characters change at once, without a fade.
					currentCharacter = (CharacterType)(((int)currentCharacter + 1) % characters.Length);				
					selectionCamera.GoToTarget((int)currentCharacter);
					break;
			}
		}
		
		if (Input.GetKeyDown("left") && Time.timeScale != 0)
		{		
			switch (currentMenu)
			{
				case MenuType.CHOOSING_MACHINE:	
					// Adding the length before the modulo keeps the index from going negative, so
					// 0 becomes the last machine.
					var nextMachine = ((int)currentMachine - 1 + machines.Length) % machines.Length;	
					FadeTeam((MachineType)nextMachine);
					selectionCamera.GoToTarget(nextMachine);						
					break;
				case MenuType.CHOOSING_CHARACTER:
					currentCharacter = (CharacterType)(((int)currentCharacter - 1 + characters.Length) % characters.Length);				
					selectionCamera.GoToTarget((int)currentCharacter);
					break;
			}		
		}
	}
	
	/// <summary>
	/// Fades to 0, switches the menu while it is invisible, then fades back to 1. Each half takes
	/// half the camera's spot transition, so the whole fade lasts as long as the camera move.
	/// </summary>
	private void FadeMenu(MenuType m)
	{
		changingMenu = true;
		
		Tweener.AddTween(this, "alphaChangingMenu", 0f, selectionCamera.spotTransitionLength/2f, delegate() {
			currentMenu = m;
			Tweener.AddTween(this, "alphaChangingMenu", 1f, selectionCamera.spotTransitionLength/2f, delegate() {
				changingMenu = false;
			});			
		});			
	}		
	
	/// <summary>
	/// Same pattern as FadeMenu, timed to the camera's target transition; the team panel swaps
	/// while it is fully transparent.
	/// </summary>
	private void FadeTeam(MachineType m)
	{
		changingMachine = true;
		
		Tweener.AddTween(this, "alphaChangingMachine", 0f, selectionCamera.targetTransitionLength/2f, delegate() {
			currentMachine = m;
			Tweener.AddTween(this, "alphaChangingMachine", 1f, selectionCamera.targetTransitionLength/2f, delegate() {
				changingMachine = false;
			});			
		});	
	}

	void OnGUI ()
	{				
		Rect rect = new Rect();

		Color defaultColor = GUI.color;
		Color tempColor = GUI.color;		
		
		bool overNext = false;
		bool overBack = false;
		
		// The menu alpha tints everything drawn until GUI.color is reset at the end of the branch.
		if (changingMenu)
		{
			GUI.color = new Color(defaultColor.r, defaultColor.g, defaultColor.b, alphaChangingMenu);
		}				
		
		if (currentMenu == MenuType.CHOOSING_MACHINE)
		{	
			if (!blocked)
			{
				Vector2 mousePos = Event.current.mousePosition;
				pointedMachine = MachineType.NONE;
				outSelectionItem = false;
				
				// The next button is hit-tested as a circle of radius 64 centred on its texture's
				// square; the test below is x² + y² < r².
				float radius = 64;
				float xButton = mousePos.x - (Screen.width - 182 + radius);
				float yButton = mousePos.y - (yRelativeNextButton + radius);
				
				// Left edge of a slanted band that moves 0.439 px right per pixel down; at the top
				// of the list it sits at 0.439 × 196 ≈ 86.
				float xSelection = 0.4390244f * mousePos.y + 0.4390244f * (196 - yRelativeMachine * Screen.height);
				
				if (!clickedOutItem)
				{
					outSelectionItem = true;
					
					for (int i = 0; i < machines.Length; i++)
					{
						// Each row is 38 px high. Index i sits in row i in the first column and
						// row i - 3 in the second.
						if (mousePos.x > xSelection + offsetMachines[i >= 5 ? 0 : 1] 
						 && mousePos.x < xSelection + offsetMachines[i >= 5 ? 1 : 2] 
						 && mousePos.y > (yRelativeMachine * Screen.height + (i + (i >= 5 ? -3 : 0)) * 38)
						 && mousePos.y < yRelativeMachine * Screen.height + (i + (i >= 5 ? -2 : 1)) * 38)
						{
							outSelectionItem = false;
							pointedMachine = (MachineType)i;
							
							// A press over an item sets orbitCamera.mouseLocked; any mouse up
							// clears it again.
							if (GameController.isMainButton() && Event.current.type == EventType.MouseDown)							
								orbitCamera.mouseLocked = true;
							
							if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)
							{
								// Stops at the first hit, so only one machine reacts to a release.
								FadeTeam((MachineType)i);
								selectionCamera.GoToTarget(i);
								break;
							}
						}
					}
					
					// next button
					if (Mathf.Pow(xButton, 2) < Mathf.Pow(radius, 2) - Mathf.Pow(yButton, 2))
					{
						outSelectionItem = false;	
						overNext = true;
						
						if (GameController.isMainButton() && Event.current.type == EventType.MouseDown)							
							orbitCamera.mouseLocked = true;								
						
						if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)
						{										
							audioNext.Play();		
	
							// The car index comes from the camera's spot 0 target, not from
							// currentMachine.
							GameController.playerCarIndex = selectionCamera.cameraSpots[0].currentTarget;
														
							// Input stays blocked for the full spot transition, which matches the
							// length of FadeMenu.
							blocked = true;
							FadeMenu (MenuType.CHOOSING_CHARACTER);			
							Tweener.AddTween(this, selectionCamera.spotTransitionLength, delegate() {
								blocked = false;					
							});							
							
							selectionCamera.GoToSpot(1);	
						}	
					}
				}
				
				if (outSelectionItem && GameController.isMainButton() && Event.current.type == EventType.MouseDown)				
					clickedOutItem = true;
				
				if (Event.current.type == EventType.MouseUp)
				{						
					orbitCamera.mouseLocked = false;							
					
					if (clickedOutItem)
						clickedOutItem = false;
				}				
			}				
			
			// Moves the highlight whenever currentMachine changes, with 0.05 s per row of travel;
			// within a column it goes straight there, for example 1 to 3 in 0.1 s.
			if (lastMachine != currentMachine)
			{
				var lastInt = (int)lastMachine;
				var currentInt = (int)currentMachine;
				
				if(lastMachine != MachineType.NONE)
				{
					if((lastInt < 5 && currentInt < 5) || (lastInt >= 5 && currentInt >= 5))
					{					
						var yMachine = yRelativeMachine * Screen.height - 3 + (currentInt + (currentInt >= 5 ? -3 : 0)) * 38;
						var xMachine = 0.4390244f * yMachine + 0.4390244f * (196 - yRelativeMachine * Screen.height) + offsetMachines[currentInt >= 5 ? 0 : 1] + (currentInt >= 5 ? -4 : -3);
						
						Tweener.AddTween(this, "ySelectedMachine", yMachine, machineSelectionTime * Mathf.Abs(currentInt - lastInt), machineTransition);
						Tweener.AddTween(this, "xSelectedMachine", xMachine, machineSelectionTime * Mathf.Abs(currentInt - lastInt), machineTransition);		
					}
					else if((lastInt < 5 && currentInt >= 5) || (lastInt >= 5 && currentInt < 5))
					{
						float intTarget;
						if(lastInt < 5 && currentInt >= 5)
							intTarget = Mathf.Min(currentInt - 3, 4);
						else
							intTarget = Mathf.Max(currentInt + 3, 5);
							
						var yMachine = yRelativeMachine * Screen.height - 3 + (intTarget + (intTarget >= 5f ? -3 : 0)) * 38f;
						var xMachine = 0.4390244f * yMachine + 0.4390244f * (196 - yRelativeMachine * Screen.height) + offsetMachines[intTarget >= 5 ? 0 : 1] + (intTarget >= 5 ? -4 : -3);
						
						Tweener.AddTween(this, "ySelectedMachine", yMachine, machineSelectionTime * Mathf.Abs(lastInt - intTarget), machineTransition);
						Tweener.AddTween(this, "xSelectedMachine", xMachine, machineSelectionTime * Mathf.Abs(lastInt - intTarget), machineTransition, delegate() {						
							xMachine = 0.4390244f * yMachine + 0.4390244f * (196 - yRelativeMachine * Screen.height) + offsetMachines[currentInt >= 5 ? 0 : 1] + (currentInt >= 5 ? -4 : -3);
							
							Tweener.AddTween(this, "xSelectedMachine", xMachine, machineSelectionTime, machineTransition, delegate() {
								yMachine = yRelativeMachine * Screen.height - 3 + (currentInt + (currentInt >= 5 ? -3 : 0)) * 38;
								xMachine = 0.4390244f * yMachine + 0.4390244f * (196 - yRelativeMachine * Screen.height) + offsetMachines[currentInt >= 5 ? 0 : 1] + (currentInt >= 5 ? -4 : -3);
								
								Tweener.AddTween(this, "ySelectedMachine", yMachine, machineSelectionTime * Mathf.Abs(currentInt - intTarget + (currentInt >= 5 ? -3 : 3)), machineTransition);
								Tweener.AddTween(this, "xSelectedMachine", xMachine, machineSelectionTime * Mathf.Abs(currentInt - intTarget + (currentInt >= 5 ? -3 : 3)), machineTransition);
							});
						});									
					}
				}	
				// Recorded at once, so a later change starts its own tween from wherever the
				// highlight is.
				lastMachine = currentMachine;				
			}
						
			rect.x = 0;
			rect.y = 0;
			
			rect.width = selectMachineTexture.width;
			rect.height = selectMachineTexture.height;
				
			GUI.DrawTexture(rect, selectMachineTexture);				
				
			// The team panel uses its own fade alpha, and the menu tint is restored after it.
			Color c = GUI.color;
			if (changingMachine)
			{
				GUI.color = new Color(defaultColor.r, defaultColor.g, defaultColor.b, alphaChangingMachine);
			}

			// team
			var machineIndex = (int)currentMachine;			

			rect.x = Screen.width - 385;
			rect.y = Screen.height - 155;
			
			// Indexed by machine, so teamsTexture needs one entry per machine.
			rect.width = teamsTexture[machineIndex].width;
			rect.height = teamsTexture[machineIndex].height;
				
			GUI.DrawTexture(rect, teamsTexture[machineIndex]);	
			
			if (changingMachine)
				GUI.color = c;
			
			if (changingMenu)
				GUI.color = defaultColor;
			
			// Recomputed on every draw so it follows resizes; the hit test earlier in this call
			// still uses the previous value.
			yRelativeNextButton = 0.426f * Screen.height;
			
			rect.x = Screen.width - 182;
			rect.y = yRelativeNextButton;
			
			rect.width = nextButtonTexture.width;
			rect.height = nextButtonTexture.height;
			
			if (overNext)
			{
				tempColor = GUI.color;
				GUI.color = new Color(0.75f, 0.75f, 0.75f, 1);
			}
			
			GUI.DrawTexture(rect, nextButtonTexture);
			
			if (overNext)
				GUI.color = tempColor;								
			
			if (changingMenu)
			{
				GUI.color = new Color(defaultColor.r, defaultColor.g, defaultColor.b, alphaChangingMenu);
			}				
			
			// machines
			
			rect.width = machinesTexture[0].width;
			rect.height = machinesTexture[0].height;
			
			for (int i = 0; i < machines.Length; i++)
			{
				// Draw positions follow the same two-column row layout as the hit test, 16 px
				// further right per row.
				rect.x = (i >= 5 ? 44 : 64) + (i + (i >= 5 ? -5 : 0)) * 16; 
				rect.y = yRelativeMachine * Screen.height + (i + (i >= 5 ? -3 : 0)) * 38;					
				
				Color defaultColor2 = GUI.color;
				// Items that are neither selected nor hovered are drawn at half brightness.
				if (machines[i].machineType != currentMachine && machines[i].machineType != pointedMachine)
				{
					GUI.color = new Color(0.5f, 0.5f, 0.5f, alphaChangingMenu);
				}
				GUI.DrawTexture(rect, machines[i].machineTexture);	
				
				GUI.color = defaultColor2;					
			}		
			
			// recalculate height

			if (oldScreenHeight != Screen.height)
			{			
				machineIndex = (int)currentMachine;
				
				ySelectedMachine = (ySelectedMachine - (machineIndex + (machineIndex >= 5 ? -3 : 0)) * 38 + 3) / oldScreenHeight * 500;
				ySelectedMachine = ySelectedMachine / 500 * Screen.height - 3 + (machineIndex + (machineIndex >= 5 ? -3 : 0)) * 38;
			}
			
			oldScreenHeight = Screen.height;			
			
			rect.x = xSelectedMachine;
			rect.y = ySelectedMachine;
						
			rect.width = machinesMaskTexture.width;
			rect.height = machinesMaskTexture.height;
				
			GUI.DrawTexture(rect, machinesMaskTexture);						
		}
		else if (currentMenu == MenuType.CHOOSING_CHARACTER || currentMenu == MenuType.NONE)
		{			
			rect.x = 0;
			rect.y = 0;
			
			rect.width = selectCharactersTexture.width;
			rect.height = selectCharactersTexture.height;
				
			GUI.DrawTexture(rect, selectCharactersTexture);														
				
			// Characters are drawn 55 px apart starting at x = 53.
			rect.x = 53;
			for (int i = 0; i < characters.Length; i++)
			{
				rect.y = yRelativeCharacter * Screen.height; 
				rect.width = characters[i].characterTexture.width;
				rect.height = characters[i].characterTexture.height;
				
				Color c = GUI.color;
				if (characters[i].characterType != currentCharacter && characters[i].characterType != pointedCharacter)
				{
					GUI.color = new Color(0.5f, 0.5f, 0.5f, alphaChangingMenu);
				}
				GUI.DrawTexture(rect, characters[i].characterTexture);	
				
				GUI.color = c;	
				
				rect.x += 55;			
			}				
			
			if (!blocked)
			{
				Vector2 mousePos = Event.current.mousePosition;
				rect.x = 0;
				
				pointedCharacter = CharacterType.NONE;
				outSelectionItem = false;
					
				// Same slant as the machine band but based on 211, giving a different left edge
				// for the character row.
				float xSelection = 0.4390244f * mousePos.y + 0.4390244f * (211 - yRelativeCharacter * Screen.height);
				float radius = 64;
				float xButton = mousePos.x - (Screen.width - 182 + radius);
				float yButton = mousePos.y - (yRelativeNextButton + radius);
				
				// The back button is a circle of radius 38.
				float radius2 = 38;
				float xButton2 = mousePos.x - (Screen.width - 248 + radius2);
				float yButton2 = mousePos.y - (yRelativeBackButton + radius2);
				
				if (!clickedOutItem)
				{
					outSelectionItem = true;
					
					for (int i = 0; i < characters.Length; i++)
					{
						// The row is 123 px tall; offsets i and i+1 bound character i.
						if (mousePos.x > xSelection + offsetCharacters[i] 
						 && mousePos.x < xSelection + offsetCharacters[i+1] 
						 && mousePos.y > yRelativeCharacter * Screen.height - 0
						 && mousePos.y < yRelativeCharacter * Screen.height + 123)
						{
							outSelectionItem = false;
							pointedCharacter = (CharacterType)i;
							
							if (GameController.isMainButton() && Event.current.type == EventType.MouseDown)							
								orbitCamera.mouseLocked = true;
							
							if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)
							{
								currentCharacter = (CharacterType)i;
								selectionCamera.GoToTarget(i);
								break;
							}
						}
					}
					
					// next button
					if (Mathf.Pow(xButton, 2) < Mathf.Pow(radius, 2) - Mathf.Pow(yButton, 2))
					{
						outSelectionItem = false;	
						overNext = true;
						
						if (GameController.isMainButton() && Event.current.type == EventType.MouseDown)							
							orbitCamera.mouseLocked = true;								
						
						if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)
						{										
							audioNext.Play();		
							
							// Stores the character, leaves full screen, and loads Race. blocked
							// stays set, so the menu takes no more input.
							GameController.playerCharacter = (int)currentCharacter;
	
							blocked = true;
							GameController.fullScreenState = Screen.fullScreen;
							GameController.SetFullScreen(false);	
							Loader.LoadLevel("Race");
							currentMenu = MenuType.NONE;
						}	
					}
					else if (Mathf.Pow(xButton2, 2) < Mathf.Pow(radius2, 2) - Mathf.Pow(yButton2, 2))
					{
						outSelectionItem = false;	
						overBack = true;
						
						if (GameController.isMainButton() && Event.current.type == EventType.MouseDown)							
							orbitCamera.mouseLocked = true;								
						
						if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)
						{				
							blocked = true;
							FadeMenu (MenuType.CHOOSING_MACHINE);			
							Tweener.AddTween(this, selectionCamera.spotTransitionLength, delegate() {
								blocked = false;					
							});		
							
							selectionCamera.GoToSpot(0);	
						}	
					}																
				}
	
				if (outSelectionItem && GameController.isMainButton() && Event.current.type == EventType.MouseDown)				
					clickedOutItem = true;
				
				// Once the menu is NONE, a mouse up no longer unlocks the orbit camera.
				if (Event.current.type == EventType.MouseUp && currentMenu != MenuType.NONE)
				{						
					orbitCamera.mouseLocked = false;							
					
					if (clickedOutItem)
						clickedOutItem = false;
				}		
			}			
			
			if (lastCharacter != currentCharacter)
			{
				// Targets are 49, 103 and 159, or 0 for NONE. Duration is 0.05 s per step, so
				// PLAYER_01 to PLAYER_03 takes 0.1 s.
				Tweener.AddTween(this, "xSelection", currentCharacter == CharacterType.PLAYER_01 ? 49 : (currentCharacter == CharacterType.PLAYER_02 ? 103 : (currentCharacter == CharacterType.PLAYER_03 ? 159 : 0)), characterSelectionTime * Mathf.Abs((int)currentCharacter - (int)lastCharacter), characterTransition);
				lastCharacter = currentCharacter;				
			}

			rect.x = xSelection;
			rect.y = yRelativeCharacter * Screen.height - 4;
			
			rect.width = selectionMaskCharactersTexture.width;
			rect.height = selectionMaskCharactersTexture.height;
				
			GUI.DrawTexture(rect, selectionMaskCharactersTexture);						
			
			// back button			
			yRelativeBackButton = 0.426f * Screen.height + 70;
			
			rect.x = Screen.width - 248;
			rect.y = yRelativeBackButton;
			
			rect.width = backButtonTexture.width;
			rect.height = backButtonTexture.height;
			
			if (overBack)
			{
				tempColor = GUI.color;
				GUI.color = new Color(0.75f, 0.75f, 0.75f, 1);
			}
				
			GUI.DrawTexture(rect, backButtonTexture);
			
			if (overBack)
				GUI.color = tempColor;						
						
			if (changingMenu)
				GUI.color = defaultColor;
			
			yRelativeNextButton = 0.426f * Screen.height;
			
			rect.x = Screen.width - 182;
			rect.y = yRelativeNextButton;
			
			rect.width = nextButtonTexture.width;
			rect.height = nextButtonTexture.height;
			
			if (overNext)
			{
				tempColor = GUI.color;
				GUI.color = new Color(0.75f, 0.75f, 0.75f, 1);
			}
			
			GUI.DrawTexture(rect, nextButtonTexture);
			
			if (overNext)
				GUI.color = tempColor;								
			
			if (changingMenu)
			{
				GUI.color = new Color(defaultColor.r, defaultColor.g, defaultColor.b, alphaChangingMenu);
			}						
		}		
		
		// Reset so the full-screen, exit and logo graphics ignore the menu fade.
		if (changingMenu)		
			GUI.color = defaultColor;					
		
		rect.x = Screen.width - 88;
		rect.y = 61;
		
		rect.width = fullScreenTexture.width;
		rect.height = fullScreenTexture.height;	
		
		bool overFullScreen = false;
		
		Vector2 mousePos2 = Event.current.mousePosition;
		// The hit area is a fixed 38 × 23 box whatever the texture's size.
		if(mousePos2.x > rect.x && mousePos2.y > rect.y && mousePos2.x < rect.x + 38 && mousePos2.y < rect.y + 23)	
		{
			overFullScreen = true;
			
			if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)							
				GameController.SetFullScreen(!Screen.fullScreen);											
		}	
		
		if (overFullScreen)
		{
			tempColor = GUI.color;
			GUI.color = new Color(0.75f, 0.75f, 0.75f, 1);
		}
	
		GUI.DrawTexture(rect, fullScreenTexture);		

		if (overFullScreen)
			GUI.color = tempColor;					
		
		rect.x = Screen.width - 88;
		rect.y = 31;
		
		rect.width = exitTexture.width;
		rect.height = exitTexture.height;	
		
		mousePos2 = Event.current.mousePosition;
		
		bool overExit = false;
				
		if(mousePos2.x > rect.x && mousePos2.y > rect.y && mousePos2.x < rect.x + 38 && mousePos2.y < rect.y + 23)	
		{
			overExit = true;
			
			if (GameController.isMainButton() && Event.current.type == EventType.MouseUp)
			{																							
				// Hides the player through the external call, registers GameController.OnPlayAgain
				// with a new ExternalCommunication object, and saves the window mode for Start to
				// restore.
				ExternalCommunication.CallFlashFunction("hideUnity", Loader.flashId);		
				
				externalInterface = new GameObject("ExternalInterface");
				externalInterface.AddComponent(typeof(ExternalCommunication));
			
				ExternalCommunication.Add(new ExternalEventSimple(GameController.OnPlayAgain));								
				
				fullScreenState = Screen.fullScreen;
				GameController.SetFullScreen(false);
				
				// Outside the editor the game is silenced and frozen; a timeScale of 0 also
				// disables the keys in Update.
				if (!Application.isEditor)
				{
					AudioListener.volume = 0;
					Application.targetFrameRate = 1;
					Time.timeScale = 0;										
				}		
			}														
		}	
		
		Color c1 = GUI.color;
		if (overExit)
		{
			GUI.color = new Color(0.75f, 0.75f, 0.75f, 1);
		}
	
		GUI.DrawTexture(rect, exitTexture);		
		
		if (overExit)
			GUI.color = c1;
		
		// The logo appears only in windowed mode and is centred as if it were 900 px wide.
		if (!Screen.fullScreen)
		{	
			rect.x = 0 + (Screen.width - 900)/2;
			rect.y = Screen.height - logoTexture.height;
			
			rect.width = logoTexture.width;
			rect.height = logoTexture.height;	
		
			GUI.DrawTexture(rect, logoTexture);		
		}
	}
}
