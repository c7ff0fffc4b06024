# Stand-in for the repack's AI bridge program bot_bridge_ollama.py (the real one lets the game
# server's bots talk and act through a model that Ollama runs); not the real one. It takes the
# same command line as AiBots.Arguments gives it:
#   bot_bridge_ollama.py <bridge folder> --model M --workers N [--no-swearing] --log FILE
# It checks that Ollama (127.0.0.1:11434) has the model, writes its state to the log and to
# bridge.state in the bridge folder, and keeps running until it is ended.
import argparse, datetime, json, os, sys, time, urllib.request

a = argparse.ArgumentParser()
a.add_argument("bridge")
a.add_argument("--model", required=True)
a.add_argument("--workers", type=int, default=2)
a.add_argument("--no-swearing", action="store_true")
a.add_argument("--log", required=True)
o = a.parse_args()


def say(text):
    with open(o.log, "a", encoding="utf-8") as f:
        f.write(datetime.datetime.now().isoformat(timespec="seconds") + " " + text + "\n")


try:
    with urllib.request.urlopen("http://127.0.0.1:11434/api/tags", timeout=5) as r:
        names = [m["name"] for m in json.load(r).get("models", [])]
except OSError as e:
    say("Ollama does not answer: %s" % e)
    sys.exit(1)
if o.model not in names:
    say("Ollama has no model %s (it has: %s)" % (o.model, ", ".join(names) or "none"))
    sys.exit(1)
os.makedirs(o.bridge, exist_ok=True)
state = "model=%s workers=%d swearing=%d pid=%d\n" % (o.model, o.workers, 0 if o.no_swearing else 1, os.getpid())
with open(os.path.join(o.bridge, "bridge.state"), "w") as f:
    f.write(state)
say("bridge running: " + state.strip())
while True:
    time.sleep(60)
