#!/usr/bin/env python3
"""Stand-in for a GitLab server: the few REST v4 calls Bob makes, answered from local bare repos.

    python3 stubs/gitlab/gitlab_standin.py --repos DIR --port PORT [--token TOKEN] [--poll SECONDS]

Binds 127.0.0.1 only; --port 0 picks a free port. Prints one line "gitlab stand-in on
http://127.0.0.1:PORT" once it listens. Python 3 standard library and the `git` command only.

Projects are the bare repositories DIR/*.git, sorted by folder name and numbered 1..n in that
order at start; a repository that appears later gets the next id, and ids are never reused while
the server runs (so a restart after adding a repository may renumber). Namespace is "bob", so
DIR/lib1.git is "bob/lib1"; http_url_to_repo is the absolute path of the bare repository, which
Bob clones, pulls and pushes with LibGit2Sharp directly (no git over HTTP here).

    GET    /api/v4/projects                                  id, name, path, *_with_namespace, default_branch, ...
    GET    /api/v4/projects/:id
    GET    /api/v4/projects/:id/repository/commits?ref_name=B  git log B, newest first
    GET    /api/v4/projects/:id/repository/tags              peeled commits, newest tag first
    GET    /api/v4/projects/:id/hooks[/:hook_id]             hooks live in memory only
    POST   /api/v4/projects/:id/hooks                        JSON {url, push_events, tag_push_events}
    DELETE /api/v4/projects/:id/hooks/:hook_id               204

Lists are paged with page/per_page (default 20, max 100) and the headers X-Page, X-Per-Page,
X-Total, X-Total-Pages and X-Next-Page (empty on the last page). With --token, a request whose
PRIVATE-TOKEN header differs gets 401.
"""
import argparse, json, math, os, subprocess, sys, threading, time, urllib.request
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

NAMESPACE = "bob"
ZERO = "0" * 40
hooks, hooks_lock, next_hook_id = {}, threading.Lock(), [1]   # hook id -> hook JSON
ids, ids_lock = {}, threading.Lock()   # repository folder -> project id, first seen first


def git(repo, *args):
    """Output of `git args` in repo, or None when git fails (e.g. an empty repository)."""
    r = subprocess.run(["git", "-C", repo, *args], capture_output=True, text=True)
    return r.stdout if r.returncode == 0 else None


def projects():
    names = sorted(n for n in os.listdir(REPOS) if n.endswith(".git") and os.path.isdir(os.path.join(REPOS, n)))
    with ids_lock:
        for folder in names:
            ids.setdefault(folder, len(ids) + 1)
    result = []
    for folder in sorted(names, key=ids.get):
        i, repo, name = ids[folder], os.path.abspath(os.path.join(REPOS, folder)), folder[:-4]
        head = (git(repo, "symbolic-ref", "--short", "HEAD") or "").strip() or None
        result.append({"id": i, "name": name, "path": name,
                       "name_with_namespace": f"{NAMESPACE} / {name}",
                       "path_with_namespace": f"{NAMESPACE}/{name}",
                       "default_branch": head, "http_url_to_repo": repo, "archived": False})
    return result


def commit_json(sha, author, parents):
    return {"id": sha, "short_id": sha[:8], "author_name": author, "parent_ids": parents.split()}


def commits(project, ref):
    ref = ref or project["default_branch"]
    if not ref or ref.startswith("-"):
        return []
    out = git(project["http_url_to_repo"], "log", "--format=%H%x00%an%x00%P", ref, "--") or ""
    return [commit_json(*line.split("\0")) for line in out.splitlines()]


def tags(project):
    # "updated" = tag date (tagger date of annotated tags, commit date of lightweight ones),
    # newest first; ties go to the higher version. Annotated tags are peeled to their commit.
    fmt = "%(refname:strip=2)%00%(objecttype)%00%(objectname)%00%(authorname)%00%(parent)" \
          "%00%(*objecttype)%00%(*objectname)%00%(*authorname)%00%(*parent)"
    out = git(project["http_url_to_repo"], "for-each-ref", "refs/tags", "--sort=-v:refname",
              "--sort=-creatordate", "--format=" + fmt) or ""
    result = []
    for line in out.splitlines():
        name, t, sha, author, parents, pt, psha, pauthor, pparents = line.split("\0")
        if t == "tag":
            t, sha, author, parents = pt, psha, pauthor, pparents
        if t == "commit":   # tags of trees, blobs or nested tags are left out
            result.append({"name": name, "commit": commit_json(sha, author, parents)})
    return result


class Handler(BaseHTTPRequestHandler):
    def send_json(self, status, body=None, headers=None):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        if body is not None:
            self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        for k, v in (headers or {}).items():
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(data)

    def send_page(self, items, query):
        page = max(1, int(query.get("page", ["1"])[0]))
        per_page = min(100, max(1, int(query.get("per_page", ["20"])[0])))
        pages = max(1, math.ceil(len(items) / per_page))
        self.send_json(200, items[(page - 1) * per_page: page * per_page], {
            "X-Page": page, "X-Per-Page": per_page, "X-Total": len(items), "X-Total-Pages": pages,
            "X-Next-Page": page + 1 if page < pages else "", "X-Prev-Page": page - 1 if page > 1 else ""})

    def route(self, method):
        url = urlsplit(self.path)
        query, parts = parse_qs(url.query), [unquote(p) for p in url.path.strip("/").split("/")]
        if TOKEN is not None and self.headers.get("PRIVATE-TOKEN") != TOKEN:
            return self.send_json(401, {"message": "401 Unauthorized"})
        if parts[:2] != ["api", "v4"] or len(parts) < 3 or parts[2] != "projects":
            return self.send_json(404, {"message": "404 Not Found"})
        rest, all_projects = parts[3:], projects()
        if not rest and method == "GET":
            return self.send_page(all_projects, query)
        project = next((p for p in all_projects if rest and rest[0] in (str(p["id"]), p["path_with_namespace"])), None)
        if project is None:
            return self.send_json(404, {"message": "404 Project Not Found"})
        pid, rest = project["id"], rest[1:]
        if method == "GET" and not rest:
            return self.send_json(200, project)
        if method == "GET" and rest == ["repository", "commits"]:
            return self.send_page(commits(project, query.get("ref_name", [None])[0]), query)
        if method == "GET" and rest == ["repository", "tags"]:
            return self.send_page(tags(project), query)
        if rest[:1] != ["hooks"] or len(rest) > 2:
            return self.send_json(404, {"message": "404 Not Found"})
        with hooks_lock:
            mine = [h for h in hooks.values() if h["project_id"] == pid]
            if method == "GET" and len(rest) == 1:
                return self.send_page(mine, query)
            if method == "POST" and len(rest) == 1:
                try:
                    body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
                except ValueError:
                    body = {}
                if not isinstance(body, dict) or not body.get("url"):
                    return self.send_json(400, {"error": "url is missing"})
                hook = {"id": next_hook_id[0], "url": body["url"], "project_id": pid,
                        "push_events": bool(body.get("push_events", True)),
                        "tag_push_events": bool(body.get("tag_push_events", False)),
                        "created_at": datetime.now(timezone.utc).isoformat()}
                hooks[hook["id"]] = hook
                next_hook_id[0] += 1
                return self.send_json(201, hook)
            hook = next((h for h in mine if len(rest) == 2 and str(h["id"]) == rest[1]), None)
            if hook is None:
                return self.send_json(404, {"message": "404 Not Found"})
            if method == "GET":
                return self.send_json(200, hook)
            if method == "DELETE":
                del hooks[hook["id"]]
                return self.send_json(204)
        self.send_json(405, {"message": "405 Method Not Allowed"})

    def handle_method(self):
        try:
            self.route(self.command)
        except ValueError as e:   # e.g. page=abc
            self.send_json(400, {"error": str(e)})

    do_GET = do_POST = do_PUT = do_DELETE = handle_method


def refs_of(repo):
    out = git(repo, "for-each-ref", "--format=%(refname) %(objectname)") or ""
    return dict(line.split(" ", 1) for line in out.splitlines())


def watch_pushes(interval, seen):
    """Stands for GitLab's push webhook: pushes go straight into the bare repositories on disk,
    so poll their refs and, for every ref that changed, POST a push (branch) or tag_push (tag)
    event to each hook of that project registered for that kind of event. Errors are ignored.
    seen: repo path -> {ref: sha} as last looked at."""
    while True:
        time.sleep(interval)
        for p in projects():
            repo, now = p["http_url_to_repo"], refs_of(p["http_url_to_repo"])
            before, seen[repo] = seen.get(repo), now
            if before is None:   # a repository that appeared since the last look
                continue
            for ref in sorted(set(before) | set(now)):
                old, new = before.get(ref, ZERO), now.get(ref, ZERO)
                if old == new:
                    continue
                tag = ref.startswith("refs/tags/")
                kind = "tag_push" if tag else "push"
                event = {"object_kind": kind, "event_name": kind, "ref": ref, "before": old, "after": new,
                         "project_id": p["id"], "project": {"id": p["id"], "path_with_namespace": p["path_with_namespace"]}}
                with hooks_lock:
                    urls = [h["url"] for h in hooks.values() if h["project_id"] == p["id"]
                            and h["tag_push_events" if tag else "push_events"]]
                for url in urls:
                    req = urllib.request.Request(url, json.dumps(event).encode(), method="POST", headers={
                        "Content-Type": "application/json", "X-Gitlab-Event": "Tag Push Hook" if tag else "Push Hook"})
                    try:
                        urllib.request.urlopen(req, timeout=5).close()
                    except Exception as e:
                        print(f"hook {url} failed: {e}", file=sys.stderr, flush=True)


if __name__ == "__main__":
    ap = argparse.ArgumentParser(description="Stand-in for a GitLab server over local bare repositories.")
    ap.add_argument("--repos", required=True, help="folder holding the bare repositories (*.git)")
    ap.add_argument("--port", type=int, default=0, help="port on 127.0.0.1; 0 picks a free one")
    ap.add_argument("--token", help="if given, requests need this PRIVATE-TOKEN header")
    ap.add_argument("--poll", type=float, default=1.0, help="seconds between checks for pushes")
    args = ap.parse_args()
    REPOS, TOKEN = args.repos, args.token
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    seen = {p["http_url_to_repo"]: refs_of(p["http_url_to_repo"]) for p in projects()}
    threading.Thread(target=watch_pushes, args=(args.poll, seen), daemon=True).start()
    print(f"gitlab stand-in on http://127.0.0.1:{server.server_address[1]}", flush=True)
    server.serve_forever()
