namespace ApiServer;

public static class TasksApi
{
    // Tasks, task choices, notifications.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
