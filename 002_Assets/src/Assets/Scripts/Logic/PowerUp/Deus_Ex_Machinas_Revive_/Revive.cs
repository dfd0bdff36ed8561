/*
 * PowerUp subclass that adds nothing to the base behaviour.
 */
using UnityEngine;

public class Revive : PowerUp {

}
