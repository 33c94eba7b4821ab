/*
 * Declares an empty UI class that takes all its behaviour from EvriViaUI.
 */
using UnityEngine;

public class EvriViaAchievement : EvriViaUI {
}
