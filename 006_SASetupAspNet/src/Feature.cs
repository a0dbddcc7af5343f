namespace SASetupAspNet {
    // The features the wizard adds or removes, numbered as GetInstalledFeatureVersions indexes them.
    public enum Feature {
        Membership = 1,
        Roles,
        Profile,
        Personalization,
        WebEvents
    }
}
