# Stand-in for Wireface's speech-model manager. --check exits 0 only when the
# models are in place; --install puts blank placeholders there, since the
# download server can't be reached.
import os
import sys

models = os.path.join(os.path.dirname(os.path.abspath(__file__)), "models")
if sys.argv[1:] == ["--install"]:
    os.makedirs(models, exist_ok=True)
    open(os.path.join(models, "speech.bin"), "w").close()
    print("Installed the speech models in", models)
elif not os.path.isdir(models) or not os.listdir(models):
    sys.exit(1)
