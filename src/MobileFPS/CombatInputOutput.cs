namespace MobileFPS
{
    // Holds the combat input written by the on-screen controls,
    // the weapons manager inherits from it and acts on it.
    public class CombatInputOutput : PlayerEventsReceiver
    {
        // True on the press of the attack button
        public bool tryAttackOnce;
        // True while the attack button is held
        public bool tryAttackContinuous;
        // True on the press of the reload button
        public bool tryReload;

        // Returns true while the attack input is held.
        public bool isAttacking
        {
            get { return tryAttackOnce || tryAttackContinuous; }
        }
    }
}
