namespace Bob
{
    /// <summary>
    /// Only the two push-event fields used here are mapped; other JSON properties are ignored on
    /// deserialization.
    /// </summary>
    class GitHookEvent
    {
        public int project_id;
        public string event_name;
        /*
         https://docs.gitlab.com/ee/user/project/integrations/webhook_events.html#git-push-events example:
        {
          "object_kind": "push",
          "event_name": "push",
          "before": "3c6486c27cd7d8ace6874af0391cfc38b0a01287",
          "after": "0b5a70262eac602b97d88c36d75c5d53e4255c79",
          "ref": "refs/heads/development",
          "checkout_sha": "0b5a70262eac602b97d88c36d75c5d53e4255c79",
          "project_id": 38467950,
         */
    }

}
