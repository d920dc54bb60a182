namespace MobileFPS
{
    // How the next footstep sound is picked from the list.
    public enum FootstepsPlayMethod
    {
        Random,
        RandomExcludeLast,
        Sequential
    }
}
